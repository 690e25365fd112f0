/*
 * Shows three on/off audio options (voice enhance, voice gain and voice receipt) behind a one-time
 * "more settings" expander, and toggles each of them through the shared AudioControl state. The
 * constructor reads each current setting and paints its pair of indicators. Each click handler
 * asks AudioControl to apply the opposite value, then reads the setting again. The indicators
 * therefore show whatever the setting holds after the call, not what was requested. Any value
 * other than eDisable is shown as on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using static lansaTor.Controllers.AudioControl;

namespace lansaTor.SettingModule
{
    /// <summary>
    /// AudioMoreSetting.xaml 的交互逻辑
    /// </summary>
    public partial class AudioMoreSetting : UserControl
    {
        #region UI消息驱动

        /// <summary>
        /// Records whether the extra rows have been revealed. It is only ever set to true, so
        /// expansion happens once per control instance.
        /// </summary>
        bool moreSettingExpand = false;

        #endregion

        #region 构造函数

        public AudioMoreSetting()
        {
            this.InitializeComponent();
        

            // Sync each indicator pair with the current AudioControl settings so the control opens
            // showing the stored state.
            OnVoiceEnhanceSwitchChanged(EnableVoiceEnhance != EnableAndDisableLorriRoMRC.eDisable);
            OnVoiceGainSwitchChanged(EnableVoiceGain != EnableAndDisableLorriRoMRC.eDisable);
            OnVoiceReceiptSwitchChanged(EnableVoiceReceipt != EnableAndDisableLorriRoMRC.eDisable);
        }

        #endregion

        #region 音量页面


        /// <summary>
        /// Shows exactly one of the On/Off indicator images. Collapsed rather than Hidden frees the
        /// layout space of the image that is not shown. The gain and receipt methods below follow
        /// the same pattern.
        /// </summary>
        private void OnVoiceEnhanceSwitchChanged(bool enable)
        {
            if (enable)
            {
                this.VoiceEnhanceIndicatorOn.Visibility = System.Windows.Visibility.Visible;
                this.VoiceEnhanceIndicatorOff.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.VoiceEnhanceIndicatorOn.Visibility = System.Windows.Visibility.Collapsed;
                this.VoiceEnhanceIndicatorOff.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void OnVoiceGainSwitchChanged(bool enable)
        {
            if (enable)
            {
                this.VoiceGainIndicatorOn.Visibility = System.Windows.Visibility.Visible;
                this.VoiceGainIndicatorOff.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.VoiceGainIndicatorOn.Visibility = System.Windows.Visibility.Collapsed;
                this.VoiceGainIndicatorOff.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void OnVoiceReceiptSwitchChanged(bool enable)
        {
            if (enable)
            {
                this.VoiceReceiptIndicatorOn.Visibility = System.Windows.Visibility.Visible;
                this.VoiceReceiptIndicatorOff.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.VoiceReceiptIndicatorOn.Visibility = System.Windows.Visibility.Collapsed;
                this.VoiceReceiptIndicatorOff.Visibility = System.Windows.Visibility.Visible;
            }
        }

        #endregion

        private void MoreSettingClicked(object sender, MouseButtonEventArgs e)
        {
            // Only the first click does anything. It reveals the three option rows and their
            // indicators and collapses the expander itself, so nothing here folds them back.
            if (this.moreSettingExpand == false)
            {
                this.moreSettingExpand = true;
                this.VoiceEnhanceIndicator.Visibility = System.Windows.Visibility.Visible;
                this.VoiceEnhance.Visibility = System.Windows.Visibility.Visible;
                this.VoiceGainIndicator.Visibility = System.Windows.Visibility.Visible;
                this.VoiceGain.Visibility = System.Windows.Visibility.Visible;
                this.ReceiptVoiceIndicator.Visibility = System.Windows.Visibility.Visible;
                this.ReceiptVoice.Visibility = System.Windows.Visibility.Visible;
                this.MoreSetting.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void VoiceEnhanceLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Flip the setting: any value other than eDisable becomes eDisable, and eDisable
            // becomes eEnable. For example, a stored eEnable is applied as eDisable, and after the
            // reread the indicator shows Off.
            ApplyVoiceEnhanceConfiguration(EnableVoiceEnhance != EnableAndDisableLorriRoMRC.eDisable ? EnableAndDisableLorriRoMRC.eDisable : EnableAndDisableLorriRoMRC.eEnable);
            OnVoiceEnhanceSwitchChanged(EnableVoiceEnhance != EnableAndDisableLorriRoMRC.eDisable);
        }

        private void VoiceGainLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same apply-then-reread sequence as voice enhance. Gain and receipt are independent,
            // so toggling one leaves the others untouched.
            ApplyVoiceGainConfiguration(EnableVoiceGain != EnableAndDisableLorriRoMRC.eDisable ? EnableAndDisableLorriRoMRC.eDisable : EnableAndDisableLorriRoMRC.eEnable);
            OnVoiceGainSwitchChanged(EnableVoiceGain != EnableAndDisableLorriRoMRC.eDisable);
        }

        private void VoiceReceiptLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ApplyVoiceReceiptConfiguration(EnableVoiceReceipt != EnableAndDisableLorriRoMRC.eDisable ? EnableAndDisableLorriRoMRC.eDisable : EnableAndDisableLorriRoMRC.eEnable);
            OnVoiceReceiptSwitchChanged(EnableVoiceReceipt != EnableAndDisableLorriRoMRC.eDisable);
        }
    }
}
