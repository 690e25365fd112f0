/*
 * Shows a notice owned by the main window, which the user dismisses with a button. Once loaded it
 * is made topmost, kept out of the taskbar and placed by SetWindowLocation.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace lansaTor.TipsModule {
    public partial class RecoveryTips : Window {
        public RecoveryTips() {
            InitializeComponent();
            Loaded += TipsLoaded;
        }

		private void TipsLoaded(object sender, RoutedEventArgs e) {
            Owner = MainWindow.Instance();
			SetWindowLocation();
            Topmost = true;
            this.ShowInTaskbar = false;
        }

		private void SetWindowLocation() {
            // When the main window is hidden, the notice sits 50 units from the top, centred
            // across the primary screen width using its set Width.
            if(MainWindow.Instance().Visibility == Visibility.Hidden)
            {
                var screenWidth = SystemParameters.PrimaryScreenWidth;
                this.Top = 50;
                this.Left = (screenWidth - this.Width) / 2;
            }
            else
            {
                var mainWindow = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                if (mainWindow != null)
                {
                    double x = 0;
                    double y = 0;
                    // A maximized window keeps its restored position in Left and Top, so x is
                    // measured from the screen edge and y is 0. Otherwise the notice is centred on
                    // the main window and aligned with its top.
                    if (mainWindow.WindowState == WindowState.Maximized)
                    {
                        x = mainWindow.ActualWidth / 2 - this.ActualWidth / 2;
                        y = 0;
                    }
                    else
                    {
                        x = mainWindow.Left + mainWindow.ActualWidth / 2 - this.ActualWidth / 2;
                        y = mainWindow.Top;
                    }
                    this.Left = x;
                    this.Top = y;
                }
            }
		}

        private void Btn_Know_Close(object sender, MouseButtonEventArgs e) {
            Close();
        }
    }
}
