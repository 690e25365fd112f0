using System.ComponentModel;
using System.Windows;
using log4net;

namespace lansaTor.Common.UI
{
    /// <summary>
    /// 提示弹框的基类（如 WarnEndMeetingDialog）：居于主窗口之上、不进任务栏；
    /// 弹框多为单例，关闭时只隐藏，以便下次 ShowWindow 再次显示
    /// </summary>
    public class BaseWindowDialog : Window
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BaseWindowDialog));

        public BaseWindowDialog()
        {
            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// 在 UI 线程上显示弹框：主窗口可见时归属主窗口并居中其上，否则居中屏幕
        /// </summary>
        public void ShowWindow()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var mainWindow = MainWindow.Instance();
                if (mainWindow != null && mainWindow.IsVisible && !ReferenceEquals(mainWindow, this))
                {
                    Owner = mainWindow;
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                Log.Debug($"显示弹框：{GetType().Name}");
                Show();
                Activate();
            });
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // 关闭后的窗口不能再 Show，这里改为隐藏；主窗口销毁时归属窗口随之销毁，不经过这里
            e.Cancel = true;
            Hide();
            base.OnClosing(e);
        }
    }
}
