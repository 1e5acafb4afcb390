using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace IrisNotification {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	
	public partial class MainWindow : Window {
		private IntPtr window_handle = IntPtr.Zero;
		private bool has_exited = false;
		private int exit_code = 0;
		
		// Keeps track of the spot on the screen the window is currently taking. Each spot is 84 pixels off the lower edge of the screen.
		private int current_spot = 0;
		
		private bool is_first_spot_change = true;
		
		
		public MainWindow() {
			InitializeComponent();
		}
		
		/// <summary>
		/// Expects args 1 title, 2 message, 3 icon URL, 4 spot, 5 timeout in ms, 6 optional hex
		/// window handle; fewer than six entries throws.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e) {
			string[] args = Environment.GetCommandLineArgs();
			
			// Spot the Window
			int spot = int.Parse(args[4]);
			
			// Uses the work area, so the window sits beside the taskbar rather than over it.
			this.Left = SystemParameters.WorkArea.Right - this.Width;
			this.Top = TopLocationForSpot(spot);
			current_spot = spot;

			// fill text fields with content from args
			title.Text = args[1];
			message.Text = args[2];
			
			download_image(args[3]);
			
			// Do not read args[4] because it is the spot.
			
			if (args.Length >= 7) {
				// Hex digits with no 0x prefix; without this argument the handle stays zero and
				// clicks skip activation.
				window_handle = new IntPtr(long.Parse(args[6], System.Globalization.NumberStyles.HexNumber));
			}
			
			// Fade in
			Storyboard entrance_storyboard = (Storyboard) this.TryFindResource("entrance");
			entrance_storyboard.Begin();
			
			// Fade out after timeout
			int timeoutInMS = int.Parse(args[5]);
			// Timer sleeps off the UI thread and hands the close back through the Dispatcher.
			new System.Threading.Thread(() => {
				System.Threading.Thread.Sleep(timeoutInMS); // Wait
				this.Dispatcher.BeginInvoke(new Action(() => {
					close_notification();
				}));
			}){IsBackground = true}.Start();
			
			// Kill process 2.5s after the timeout
			new System.Threading.Thread(() => {
				// Fallback exit if shutdown stalls; 2.5s leaves room for the 550ms exit wait.
				int killTimeout = 2500; // 2.5s 
				System.Threading.Thread.Sleep(timeoutInMS); // Wait
				System.Threading.Thread.Sleep(killTimeout); // Wait
				Process.GetCurrentProcess().Kill();
			}){IsBackground = true}.Start();
			
			new System.Threading.Thread(consoleInputThreadCallback){IsBackground = true}.Start();
		}
		
		private double TopLocationForSpot(int spot) {
			// Each spot is 84 pixels above the previous one.
			int offsetFromBottom = spot * 84;
			return SystemParameters.WorkArea.Bottom - this.Height - offsetFromBottom;
		}
		
		private void AnimateToSpot(int spot){
			// A repeated spot number leaves the window and any running animation untouched.
			if(current_spot == spot) {
				return;
			}
			
			DoubleAnimation moveAnimation = new DoubleAnimation();
		
			// Only set the origin if this is the first time we've changed the spot.
			// Otherwise the From value is incorrect because we've already moved.
			if(is_first_spot_change){
				moveAnimation.From = TopLocationForSpot(current_spot);
			}
			
			moveAnimation.To = TopLocationForSpot(spot);
			moveAnimation.Duration = TimeSpan.FromSeconds(0.75);
			moveAnimation.EasingFunction = new CubicEase();
			
			this.BeginAnimation(Window.TopProperty, moveAnimation);
			
			// Update current spot.
			current_spot = spot;
			is_first_spot_change = false;
		}
		
		/// <summary>
		/// Runs synchronously on the UI thread; any failure leaves the icon empty.
		/// </summary>
		private void download_image(string url) {
			try {
				WebRequest request = WebRequest.Create(url);
				WebResponse response = request.GetResponse();

	            BitmapImage src = new BitmapImage();
	            src.BeginInit();
	            src.StreamSource = response.GetResponseStream();
	            src.EndInit();
	            icon.Source = src;
			}
			catch(Exception){
			}
		}
		
		/// <summary>
	    /// Activates the target process window by bringing it to the top. 
	    /// If the window was minimized, it will be restored, otherwise its position
	    /// and size will remain the same as before.
	    /// </summary>
	    /// <param name="handle">The main window handle of the target process</param>
	    private static void ActivateWindow(IntPtr handle) {
	    	if(handle == IntPtr.Zero) {
	    		return;
	    	}
	    	
	        if (Win32.IsIconic(handle)) {
	            // Restore window if minimised. Do not restore if already in
	            // normal or maximised window state, since we don't want to 
	            // change the current state of the window.
	            Win32.SendMessage(handle, Win32.WM_SYSCOMMAND, Win32.SC_RESTORE, IntPtr.Zero);
	        }
	        Win32.SetForegroundWindow(handle);	// Set foreground window
	    }
		
		private void Window_MouseLeftButtonUp(object sender, MouseEventArgs e) {
			ActivateWindow(window_handle);
			
			// Set before closing because close_notification prints it; 1 means clicked, 0 means
			// timed out.
			exit_code = 1;
			
			// Fade out
			close_notification();
		}
		
		private void close_notification() {
			// Click and timeout can both arrive here; only the first call runs.
			if(!has_exited) {
				has_exited = true;
				
				// The exit code also goes to stdout for the launching process.
				Console.WriteLine(exit_code.ToString());
				
				int exitAnimationDurationMS = 500;
				
				// Wait
				new System.Threading.Thread(() => {
					// Extra 50ms lets the 500ms exit storyboard finish before shutdown.
					System.Threading.Thread.Sleep(exitAnimationDurationMS + 50); // Animation time + 50ms
					this.Dispatcher.BeginInvoke(new Action(() => {
						App.Current.Shutdown(exit_code);
					}));
				}){IsBackground = true}.Start();
				
				// Animate out!
				Storyboard exit_storyboard = (Storyboard)this.TryFindResource("exit");
				exit_storyboard.Begin();
			}
		}
		
		/// <summary>
	    /// Callback for a thread that reads from STDIN.
	    /// </summary>
		private void consoleInputThreadCallback() {
			while (true) {
                string line = Console.ReadLine();
                // Null means stdin was closed; reading stops but the window stays.
                if (line == null) break;

                if (line.Length > 0) {
                    // Each non-empty line is a new spot number.
                    int new_spot = int.Parse(line);
                    this.Dispatcher.BeginInvoke(new Action(() => {
                    	// Animate the window's progress to this new spot.
						AnimateToSpot(new_spot);
					}));
                }
            }
		}
	}
}
