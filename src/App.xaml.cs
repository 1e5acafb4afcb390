using System.Windows;

namespace IrisNotification {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application {
		/// <summary>
		/// Adds nothing beyond the default Application construction.
		/// </summary>
		public App() {
		}
	}
}
