/*
 * Single, lazily created window that asks the user to confirm turning off live transcription and
 * translation, owned by the main window. On load it centers itself over the main window and leaves
 * the taskbar. Confirming hides it and then sends two commands, one switching transcription off
 * and one switching translation off. Cancelling only hides it, so the same instance can be shown
 * again.
 */
using System.Linq;
using System.Windows;
using lansaTor.Controllers;
using System.Windows.Input;

namespace lansaTor.TipsModule
{
    /// <summary>
    /// 实时字幕关闭指引
    /// </summary>
    public partial class SwtichTransOffTips : Window
    {
        private static readonly object lockObject = new object();
        private static SwtichTransOffTips instance;
        private SwtichTransOffTips()
        {
            InitializeComponent();
            Loaded += NormalTips_Loaded;
            this.Owner = MainWindow.Instance();
        }
        public static SwtichTransOffTips GetInstance()
        {
            // This is double-checked locking: the outer test skips the lock once the instance
            // exists, and the inner one stops two threads that both saw null from each building a
            // window.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new SwtichTransOffTips();
                    }
                }
            }
            return instance;
        }

        private void NormalTips_Loaded(object sender, RoutedEventArgs e)
        {
            SetWindowLocation();
            ShowInTaskbar = false;
        }

        /// <summary>
        /// 设置窗口位置，窗口始终围绕主窗口居中
        /// </summary>
        private void SetWindowLocation()
        {
            var mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            if (mainWindow != null)
            {
                // Centering example: a main window at Left 100 that is 800 wide, with this window
                // 200 wide, gives 100 + 400 - 100 = 400. ActualWidth and ActualHeight are only
                // measured after layout, which is why this runs from Loaded.
                var centerX = mainWindow.Left + (mainWindow.ActualWidth / 2) - (ActualWidth / 2);
                var centerY = mainWindow.Top + (mainWindow.ActualHeight / 2) - (ActualHeight / 2);
                Left = centerX;
                Top = centerY;
            }
        }

        /// <summary>
        /// 确认，关闭转写和翻译
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClickSure(object sender, MouseButtonEventArgs e)
        {
            Hide();
            CommandController.SendCommand(new CommandArgs()
            {
                command = "SWITCH_TRANSCRIBE",
                data = new
                {
                    act = "off"
                }
            });
            CommandController.SendCommand(new CommandArgs()
            {
                command = "SWITCH_TRANSLATE",
                data = new
                {
                    act = "off"
                }
            });
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClickCancel(object sender, MouseButtonEventArgs e)
        {
            this.Hide();
        }
    }
}
