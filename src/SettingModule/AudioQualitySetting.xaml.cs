/*
 * Lets the user choose between a music/professional audio mode and a denoise mode with a
 * selectable level, keeping the screen in step with AudioControl. The level list is bound to
 * AudioControl's SupportDenoiseLevel collection, and each item's State marks which level is
 * current. Each time the control is loaded it rereads CurrentDenoiseType and
 * CurrentDenoiseModeType and repaints. The two mode click handlers first update the visuals and
 * then call ApplyDenoiseConfiguration, so the two modes are shown and applied as mutually
 * exclusive.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using static lansaTor.Controllers.AudioControl;

namespace lansaTor.SettingModule
{
    /// <summary>
    /// AudioQualitySetting.xaml 的交互逻辑
    /// </summary>
    public partial class AudioQualitySetting : UserControl
    {
        #region 构造函数

        public AudioQualitySetting()
        {
            this.InitializeComponent();
            this.Loaded += this.ContentLoaded;
            this.Unloaded += this.ContentUnLoaded;

            // The list shows the shared level items directly, so the State values written by
            // OnDenoiseModeChanged land on the objects in SupportDenoiseLevel itself.
            this.DenoiseModelList.ItemsSource = SupportDenoiseLevel;
        }

        #endregion

        #region 响应显示控制

        private void ContentLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded event, not just once, so returning to this page picks up
            // settings changed elsewhere. Music shows as on only for eMusic, and denoise only for
            // eDenoise.
            OnMusicAndProfessionalModeChanged(CurrentDenoiseType == DenoiseType.eMusic);
            OnDenoiseModeChanged(CurrentDenoiseType == DenoiseType.eDenoise, CurrentDenoiseModeType);
        }

        private void ContentUnLoaded(object sender, RoutedEventArgs e)
        {
            
        }

        #endregion

        #region 音质设置三态控制

        private void OnDenoiseModeChanged(bool enable, DenoiseLevel id)
        {
            // Mark only the item whose Id matches as current. Hidden rather than Collapsed keeps
            // each marker's layout space reserved.
            for (int i = 0; i < SupportDenoiseLevel.Count; i++)
            {
                if (SupportDenoiseLevel[i].Id == id)
                {
                    SupportDenoiseLevel[i].State = System.Windows.Visibility.Visible;
                }
                else
                {
                    SupportDenoiseLevel[i].State = System.Windows.Visibility.Hidden;
                }
            }

            // Reread the items so the changed State values appear in the list.
            this.DenoiseModelList.Items.Refresh();


            // Both branches set the same label text from the matching level. They differ only in
            // the indicator pair and in whether the label and selector accept input, so a disabled
            // denoise still names its level. If no level matches, the label keeps its previous
            // text.
            if (enable)
            {
                this.DenoiseIndicatorOn.Visibility = System.Windows.Visibility.Visible;
                this.DenoiseIndicatorOff.Visibility = System.Windows.Visibility.Collapsed;
				
				this.CurrentDenoiseMode.IsEnabled = true;
				this.SelectDenoiseMode.IsEnabled = true;
				
                for (int i = 0; i < SupportDenoiseLevel.Count; i++)
                {
                    if (SupportDenoiseLevel[i].Id == id)
                    {
                        this.CurrentDenoiseMode.Text = SupportDenoiseLevel[i].Name;
                        break;
                    }
                }
            }
            else
            {
                this.DenoiseIndicatorOn.Visibility = System.Windows.Visibility.Collapsed;
                this.DenoiseIndicatorOff.Visibility = System.Windows.Visibility.Visible;

                this.CurrentDenoiseMode.IsEnabled = false;
                this.SelectDenoiseMode.IsEnabled = false;

                for (int i = 0; i < SupportDenoiseLevel.Count; i++)
                {
                    if (SupportDenoiseLevel[i].Id == id)
                    {
                        this.CurrentDenoiseMode.Text = SupportDenoiseLevel[i].Name;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Paints the music/professional indicator and recolours the current-level label with one
        /// of two fixed colours. It does not touch the denoise indicator, so the callers pair it
        /// with OnDenoiseSwitchChanged.
        /// </summary>
        private void OnMusicAndProfessionalModeChanged(bool enable)
        {
            if (enable)
            {
                this.CurrentDenoiseMode.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFD6D6D6"));
                this.MusicAndProfessionalIndicatorOn.Visibility = System.Windows.Visibility.Visible;
                this.MusicAndProfessionalIndicatorOff.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.CurrentDenoiseMode.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF303030"));
                this.MusicAndProfessionalIndicatorOn.Visibility = System.Windows.Visibility.Collapsed;
                this.MusicAndProfessionalIndicatorOff.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void OnDenoiseSwitchChanged(bool enable)
        {
            OnDenoiseModeChanged(enable, CurrentDenoiseModeType);
        }
        #endregion

        #region 降噪处理
        /// <summary>
        /// 选择降噪模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectDenoiseModeMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.DenoiseModePopup.IsOpen = true;
        }

        private void DenoisePopItemPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.DenoiseModePopup.IsOpen = false;

            // Expects the sender to be a ListViewItem whose DataContext is a DenoiseLevelItem;
            // otherwise a cast yields null and reading Id throws. The popup opens only from the
            // selector, which is disabled outside denoise mode, so a level is picked only while
            // denoise is already on.
            DenoiseLevel id = ((sender as ListViewItem).DataContext as DenoiseLevelItem).Id;
            OnDenoiseModeChanged(true, id);
            ApplyDenoiseConfiguration(DenoiseType.eDenoise, id);
        }


        /// <summary>
        /// 响应音乐和专业模式开关
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MusicAndProfessionalMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnDenoiseSwitchChanged(false);   // 降噪关闭
            OnMusicAndProfessionalModeChanged(true);
            ApplyDenoiseConfiguration(DenoiseType.eMusic, CurrentDenoiseModeType);
        }

        /// <summary>
        /// 响应降噪开关
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DenoiseMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnDenoiseSwitchChanged(true);
            OnMusicAndProfessionalModeChanged(false);
            ApplyDenoiseConfiguration(DenoiseType.eDenoise, CurrentDenoiseModeType);
        }
        #endregion

        private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Any wheel scroll over the control closes the level popup.
            this.DenoiseModePopup.IsOpen = false;
        }
    }
}
