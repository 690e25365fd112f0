/*
 * Asks for confirmation before locking the meeting. Confirming sends a LOCK command with status
 * on, and cancelling only closes the window. Once loaded, the window centres itself over the main
 * window.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace lansaTor.TipsModule {
    public partial class LockMeetingDialog : Window {
        public LockMeetingDialog() {
            InitializeComponent();
            Loaded += NormalTips_Loaded;
        }

        private void NormalTips_Loaded(object sender, RoutedEventArgs e) {
			SetWindowLocation();
			this.ShowInTaskbar = false;
			Topmost = true;
		}

		/// <summary>
		/// Runs from Loaded, when ActualWidth and ActualHeight are known, and centres on both axes.
		/// If no MainWindow is open, the default position stays.
		/// </summary>
		private void SetWindowLocation() {
            var mainWindow = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            if (mainWindow != null) {
                double x = mainWindow.Left + mainWindow.ActualWidth / 2 - this.ActualWidth / 2;
                double y = mainWindow.Top + mainWindow.ActualHeight / 2 - this.ActualHeight / 2;
                this.Left = x;
                this.Top = y;
            }
		}

        private void ClickCancel(object sender, MouseButtonEventArgs e) {
            Close();
        }

		private void ClickSure(object sender, MouseButtonEventArgs e) {
            Controllers.CommandController.SendCommand(new Controllers.CommandArgs() { command = "LOCK", data = new { status = "on" } });
            Close();
		}
    }
}
