/*
 * Confirms taking over screen sharing by opening ShareScreenWindow.
 */
using lansaTor.Models;
using lansaTor.ScreenShare;
using System.Windows;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace lansaTor.TipsModule {
    /// <summary>
    /// OccupyShareDialog.xaml 的交互逻辑
    /// </summary>
    public partial class OccupyShareDialog : Window {

        public OccupyShareDialog() {
            InitializeComponent();
		}

		private void ClickCancel(object sender, MouseButtonEventArgs e) {
            Close();
		}

		/// <summary>
		/// ShowDialog blocks until the share window closes, and this dialog stays open afterwards
		/// because nothing here closes it.
		/// </summary>
		private void ClickSure(object sender, MouseButtonEventArgs e) {
            ShareScreenWindow shareScreenWindow = new ShareScreenWindow();
            shareScreenWindow.ShowDialog();
        }
    }
}
