/*
 * Shows a single shared prompt asking whether to extend the meeting by 15 minutes. GetInstance
 * creates the window lazily. On load the window is centred over the main window, made topmost and
 * kept out of the taskbar. Either choice sends EXTEND_MEETING_TIME to the server and hides the
 * prompt. Closing is cancelled and turned into a hide, and the instance is never cleared, so the
 * same window is reused.
 */
using System.Linq;
using System.Windows;
using lansaTor.Controllers;

namespace lansaTor.TipsModule
{
    public partial class ExtendMeeting15MinutesTips
    {
        private static ExtendMeeting15MinutesTips instance;
        private static readonly object lockObject = new();

       
        public ExtendMeeting15MinutesTips()
        {
            InitializeComponent();
           
            // Loaded runs after the first layout, when ActualWidth and ActualHeight are known, so
            // centring happens once for this window.
            Loaded += NormalTips_Loaded;
        }
        
        public static ExtendMeeting15MinutesTips GetInstance()
        {
            if (instance != null) return instance;
            lock (lockObject)
            {
                instance ??= new ExtendMeeting15MinutesTips();
            }

            return instance;
        }

        private void NormalTips_Loaded(object sender, RoutedEventArgs e)
        {

            //显示再主界面中间
            SetWindowLocation();
            ShowInTaskbar = false;
        }

        private void SetWindowLocation()
        {
            var mainWindow = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            if (mainWindow != null)
            {
                //显示在主界面中央
                double x = mainWindow.Left + (mainWindow.ActualWidth - this.ActualWidth) / 2;
                double y = mainWindow.Top + (mainWindow.ActualHeight - this.ActualHeight) / 2;
                this.Left = x;
                this.Top = y;
            }
            // Topmost is set even when no main window is found and the position is left unchanged.
            this.Topmost = true;
        }

        private void KeepClosedButton_Click(object sender, RoutedEventArgs e)
        {
            //向服务器请求不延长会议
            CommandController.SendCommand(new CommandArgs
            {
                command = "EXTEND_MEETING_TIME",
                data = new { time = 0 }
            });
            // Time 0 declines the extension.
            Hide();
        }

        private void EnableButton_Click(object sender, RoutedEventArgs e)
        {
            //向服务器请求延长15分钟会议
            CommandController.SendCommand(new CommandArgs
            {
                command = "EXTEND_MEETING_TIME",
                data = new { time = 900, type = 1 }
            },true);
            
            Hide();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the window alive, because a closed window could not be shown again
            // while the static instance still points to it.
            e.Cancel = true;
            Hide();
        }

     
        private void Btn_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            Hide();
        }
    }
}
