/*
 * Shows a trial-timeout prompt for captions whose buttons depend on whether the rights are already
 * purchased. Init switches between a not-purchased set (tip, cancel, purchase) and a purchased set
 * (tip, confirm). Every button handler closes the window. The purchase handler first opens the
 * caption-rights URL held by the running App, and skips that step when the URL is null or empty.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using log4net;

namespace lansaTor.TipsModule
{
    public partial class CaptionTrailTimeOutDialog : Window
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CaptionTrailTimeOutDialog));

        public CaptionTrailTimeOutDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call before showing the window. The two groups are set to opposite visibilities, so only
        /// one set of tip and buttons is ever visible.
        /// </summary>
        public void Init(bool purchased) {

            if (!purchased) {
                NotPurchaseTip.Visibility = Visibility.Visible;
                NotPurchaseCancel.Visibility = Visibility.Visible;
                Purchase.Visibility = Visibility.Visible;
                PurchasedComfirm.Visibility = Visibility.Collapsed;
                PurchasedTip.Visibility = Visibility.Collapsed;
            } else {
                NotPurchaseTip.Visibility = Visibility.Collapsed;
                NotPurchaseCancel.Visibility = Visibility.Collapsed;
                Purchase.Visibility = Visibility.Collapsed;
                PurchasedComfirm.Visibility = Visibility.Visible;
                PurchasedTip.Visibility = Visibility.Visible;
            }

        }

        private void OnCancelClicked(object sender, MouseEventArgs e) {
            Close();
        }

        /// <summary>
        /// Purchased Tip for Confirm
        /// </summary>
        private void OnConfirm(object sender, MouseEventArgs e) {
            Close();
        }

        private void OnPurchaseClicked(object sender, MouseEventArgs e) {
            Log.Debug("[CaptionPurchase Debug]:purchase caption equity via trial timeout window");
            // The URL is read at click time, so it reflects whatever value the App holds when the
            // user presses purchase.
            var url = (Application.Current as App).CurrentCaptionRightsServerURL;
            if (!string.IsNullOrEmpty(url))
            {
                // UseShellExecute hands the URL to the operating system, which opens it with the
                // default handler instead of treating it as an executable path.
                var psInfo = new ProcessStartInfo(url) { UseShellExecute = true };
                Process.Start(psInfo);
            }
            Close();
        }
    }
}
