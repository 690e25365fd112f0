/*
 * Code-behind for the camera preview user control; it only loads its XAML.
 */
namespace lansaTor.SettingModule
{
    /// <summary>
    /// CameraPreviewControl.xaml 的交互逻辑
    /// </summary>
    public partial class CameraPreviewControl : System.Windows.Controls.UserControl
    {
        public CameraPreviewControl()
        {
            InitializeComponent();
        }
    }
}
