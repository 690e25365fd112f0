/*
 * Assembles the audio settings page by placing a new test control, quality control and
 * more-settings control into its three content hosts, once, in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using static lansaTor.Controllers.AudioControl;

namespace lansaTor.SettingModule
{
    /// <summary>
    /// AudioSettings.xaml 的交互逻辑
    /// </summary>
    public partial class AudioSettings : UserControl
    {

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public AudioSettings()
        {
            this.InitializeComponent();

            AudioTestSetting.Content = new TestAudio();
            this.AudioQualitySetting.Content = new AudioQualitySetting();
            this.AudioMoreSetting.Content = new AudioMoreSetting();
        }
        #endregion


    }
}
