/*
 * Shows one shared prompt that offers to end the meeting at once. LastTenMinutetTips gets it
 * through GetInstance, writes MsgTextBlock, and shows it modally only while IsEnd and isClosed are
 * both false and it is not already visible. Ending sets IsEnd and sends an OVER command, and
 * closing sets isClosed. Both only hide the window, so the shared instance and its flags persist
 * and the prompt is not offered again.
 */
using lansaTor.Controllers;
using lansaTor.Utils;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace lansaTor.TipsModule {
	public partial class LastOneMinuteCountdownEndMeetingDialog : Window {
        private static readonly object lockObject = new object();
        private static  LastOneMinuteCountdownEndMeetingDialog instance;
        public int Countdown { private get; set; }
        public string Msg { private get; set; }
        internal bool IsEnd = false;
        public bool isClosed { get; private set; }

        /// <summary>
        /// Private so that callers go through GetInstance and always get the same window with the
        /// same flags.
        /// </summary>
        private LastOneMinuteCountdownEndMeetingDialog()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.Owner = MainWindow.Instance();
            Loaded += NormalTips_Loaded;
        }

        public static LastOneMinuteCountdownEndMeetingDialog GetInstance()
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new LastOneMinuteCountdownEndMeetingDialog();
                    }
                }
            }
            return instance;
        }

        private void NormalTips_Loaded(object sender, RoutedEventArgs e) {
            Topmost = true;
        }

		private void SetWindowLocation() {
            var mainWindow = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            if (mainWindow != null) {
                this.Owner = mainWindow;
                double x = mainWindow.Left + mainWindow.ActualWidth / 2 - this.ActualWidth / 2;
                double y = mainWindow.Top + mainWindow.ActualHeight / 2 - this.ActualHeight / 2;
                this.Left = x;
                this.Top = y;
            }
		}

        /// <summary>
        /// Hide is used instead of Close because a closed WPF window cannot be shown again, and
        /// this instance is reused.
        /// </summary>
        private void ClickEndMeeting(object sender, MouseButtonEventArgs e) {
            IsEnd = true;
            var commandArgs = new CommandArgs()
            {
                command = "OVER",
                data = new { reason = "1", error_info = ErrorCode.EndMeeting.Description }
            };
            // Here the reason field is the string "1", together with the EndMeeting description.
            Controllers.CommandController.SendCommand(commandArgs, false);
            Hide();
        }

        private void Btn_Close(object sender, MouseButtonEventArgs e) {
            isClosed = true;
            Hide();
        }
    }
}
