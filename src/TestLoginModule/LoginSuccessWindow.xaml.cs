/*
 * Window shown after a test login that lets the user create a meeting with a password or join one
 * by number. Both actions are refused while GlobalMeetingInfo already holds a meeting with a
 * non-zero MeetingId. Both go through the shared TestLauncher and its Do methods, which show their
 * own error messages, so the boolean results are not acted on here.
 */
using lansaTor.Controllers;
using System.Windows;
using lansaTor.Models;
using System.Net.Http;

namespace lansaTor.TestLoginModule
{
    public partial class LoginSuccessWindow : System.Windows.Window
    {
        private static LoginSuccessWindow instance;
        private static readonly object lockObject = new object();

        private LoginSuccessWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Builds the single window lazily, with double-checked locking on lockObject.
        /// </summary>
        public static LoginSuccessWindow Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new LoginSuccessWindow();
                        }
                    }
                }
                return instance;
            }
        }
        private void CreateMeetingButton_Click(object sender, RoutedEventArgs e)
        {
            string password = passwordBox.Password;
            // A cached meeting whose MeetingId is 0 counts as not being in a meeting, so creation
            // proceeds.
            if (GlobalMeetingInfo.Meeting != null && GlobalMeetingInfo.Meeting.MeetingId != 0)
            {
                MessageBox.Show($"您已在会中（会议号：{GlobalMeetingInfo.Meeting.Pmi}，密码：{GlobalMeetingInfo.Meeting.Password}），创会失败", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // 发起创会
            var controller = TestLauncher.GetInstance();
            var createMeetingSuccess = controller.DoCreateMeeting(password);
        }

        private void CancelCreateMeetingButton_Click(object sender, RoutedEventArgs e)
        {
            // 取消：关闭窗口，登录未完成则退出程序（LoginWindow）
            Close();
        }

        private void JoinMeetingButton_Click(object sender, RoutedEventArgs e)
        {
            var meetingId = meetingIdTextBox.Text;
            string mPassword = meetingPasswordBox.Password;

            int meetingIdInt;
            // Only whole numbers in int range pass: 12345 is accepted, while 12a or any number
            // above 2147483647 shows the format warning.
            if (!int.TryParse(meetingId, out meetingIdInt))
            {
                MessageBox.Show("会议号格式不正确", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (GlobalMeetingInfo.Meeting != null && GlobalMeetingInfo.Meeting.MeetingId != 0)
            {
                MessageBox.Show($"您已在会中（会议号：{GlobalMeetingInfo.Meeting.Pmi}，密码：{GlobalMeetingInfo.Meeting.Password}），加会失败", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // 发起加会
            var controller = TestLauncher.GetInstance();
            var joinMeetingSuccess = controller.DoJoinMeeting(meetingIdInt, mPassword);
        }

        private void CancelJoinMeetingButton_Click(object sender, RoutedEventArgs e)
        {
            // 取消：关闭窗口，登录未完成则退出程序（LoginWindow）
            Close();
        }

    }
}
