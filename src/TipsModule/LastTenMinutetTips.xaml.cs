/*
 * Shows a shared banner that counts down the meeting's remaining time and drives the end of the
 * meeting. StartCountdown runs a one-second System.Timers.Timer. Its handler runs on a pool
 * thread, passes every UI change through the Dispatcher, refreshes TimeText from CountdownText and
 * then decrements Countdown. In the last 60 seconds a host is shown
 * LastOneMinuteCountdownEndMeetingDialog and the extension prompts are hidden. At zero an OVER
 * command is sent, the main window is told to close and the timer stops.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using lansaTor.Controllers;
using lansaTor.Models;
using lansaTor.Utils;
using log4net;

namespace lansaTor.TipsModule {
    public partial class LastTenMinutetTips : Window {
        public static LastTenMinutetTips instance;
        private long Countdown;
        private readonly static ILog _log = LogManager.GetLogger(typeof(LastTenMinutetTips));
        private System.Timers.Timer timer;
        /// <summary>
        /// Countdown holds seconds. For 90061, Days is 1, Hours 1, Minutes 1 and Seconds 1; the %
        /// 24 keeps hours below a day because whole days go to Days.
        /// </summary>
        private int Days => (int)(Countdown / 86400);
        private int Hours => (int)(Countdown / 3600 % 24);
        private int Minutes => (int)(Countdown / 60 % 60);
        private int Seconds => (int)(Countdown % 60);
        /// <summary>
        /// Picks the coarsest wording that fits. 3600 gives "1小时后", 3725 gives "1小时2分钟5秒", 125
        /// gives "2:5s" with no zero padding, and 45 gives "45s".
        /// </summary>
        private string CountdownText {
            get {
                if (Countdown >= 86400) {
                    return $"会议将在{Days}天{Hours}小时{Minutes}分钟{Seconds}秒后结束";
                }
                else if (Countdown >= 3600) {
                    if(Minutes == 0 && Seconds == 0) {
                        return $"会议将在{Hours}小时后结束";
                    } else {
                        return $"会议将在{Hours}小时{Minutes}分钟{Seconds}秒后结束";
                    }
                } else if (Countdown >= 60) {
                    if (Seconds == 0) {
                        return $"会议将在{Minutes}分钟后结束";
                    } else {
                        return $"会议将在{Minutes}:{Seconds}s后结束";
                    }
                } else {
                    return $"会议将在{Seconds}s后结束";
                }
            }
        }
        private static readonly object lockObject = new object();
        public static LastTenMinutetTips GetInstance()
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new LastTenMinutetTips();
                    }
                }
            }
            return instance;
        }

        private LastTenMinutetTips() {
            InitializeComponent();
            Loaded += NormalTips_Loaded;
        }

		private void NormalTips_Loaded(object sender, RoutedEventArgs e) {
			SetWindowLocation();
			this.ShowInTaskbar = false;
			Topmost = true;
		}

        private void SetWindowLocation() {
            MainWindow mainWindow = MainWindow.Instance();
            this.Owner = mainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // When the main window is hidden, the banner sits 60 units from the top, centred on
            // the primary screen using its set Width.
            if (mainWindow.Visibility == Visibility.Hidden)
            {
                var screenWidth = SystemParameters.PrimaryScreenWidth;
                var screenHeight = SystemParameters.PrimaryScreenHeight;
                this.Top = 60;
                this.Left = (screenWidth - this.Width) / 2;
            }
            else
            {
                var mw = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                if (mw != null)
                {
                    double x = 0;
                    double y = 0;
                    // A maximized window keeps its restored position in Left and Top, so x is
                    // measured from the screen edge and y is 0. Otherwise the banner is centred on
                    // the window's width and aligned with its top edge.
                    if (mw.WindowState == WindowState.Maximized)
                    {
                        _log.Debug($"父窗口是全屏状态，left的值：{mw.Left}");
                        x = mw.ActualWidth / 2 - this.ActualWidth / 2;
                        y = 0;
                    }
                    else
                    {
                        _log.Debug($"父窗口非全屏状态，left的值：{mw.Left}");
                        x = mw.Left + mw.ActualWidth / 2 - this.ActualWidth / 2;
                        y = mw.Top;
                    }
                    this.Left = x;
                    this.Top = y;
                }
            }
        }

        

        /// <summary>
        /// Negative times are ignored. A running timer is stopped and replaced, so only one tick
        /// handler updates the banner.
        /// </summary>
        internal void StartCountdown(long time) {
            if (time < 0)
            {
                return;
            }
            if (timer != null) {
                timer.Stop();
                timer = null;
            }
            Countdown = time;
            timer = new System.Timers.Timer(1000);
            // Elapsed fires on a thread-pool thread, which is why each UI access below goes
            // through Dispatcher.InvokeAsync. The queued actions read Countdown when they run,
            // which may be after the decrement at the end of this handler.
            timer.Elapsed += (object sender, ElapsedEventArgs e) => {
                // From 60 seconds down, this runs on every tick for a host. The dialog text is
                // refreshed each time, but the flag and visibility check stops it from opening
                // twice or after the user has ended or dismissed it.
                if (Countdown <= 60) {
                    Models.Attendee attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
                    if (attendee != null && Models.RoleEnumHelper.IsHost(attendee.role)) {
                        Dispatcher.InvokeAsync(() =>
                        {
                            var dialog = LastOneMinuteCountdownEndMeetingDialog.GetInstance();
                            dialog.MsgTextBlock.Text = string.Format("会议将在%ss后结束".Replace("%s", "{0}"), Countdown);
                            if(dialog.IsEnd == false && dialog.isClosed == false && dialog.Visibility != Visibility.Visible) {
                                dialog.ShowDialog();
                                Visibility = Visibility.Hidden;
                            }
                            if (ExtendMeetingDialog.GetInstance().IsVisible) {
                                ExtendMeetingDialog.GetInstance().Hide();
                            }
                            if (ExtendMeeting15MinutesTips.GetInstance().IsVisible) {
                                ExtendMeeting15MinutesTips.GetInstance().Hide();
                            }
                        });
                    }
                }
                // Hosts send reason 1 and everyone else sends reason 2, both with the
                // CountdownEndMeeting description.
                if (Countdown == 0) {
                    int reason = 2;
                    Models.Attendee attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
                    if (attendee != null && Models.RoleEnumHelper.IsHost(attendee.role)) {
                        reason = 1;
                    }
                    ErrorCode errorCode = ErrorCode.CountdownEndMeeting;
                    var commandArgs = new CommandArgs()
                    {
                        command = "OVER",
                        data = new { reason = reason, error_info = errorCode.Description }
                    };
                    Controllers.CommandController.SendCommand(commandArgs, false);
                    InternalEvents.TriggerMainWindowClose(errorCode, false);
                    Dispatcher.InvokeAsync(() => {
                        this.Hide();
                    });
                    timer.Stop();
                }
                Dispatcher.InvokeAsync(() => {
                    TimeText.Text = CountdownText;
                });
                Countdown--;
            };
            timer.Start();
            this.Owner = MainWindow.Instance();
        }

		private void Click_Close(object sender, MouseButtonEventArgs e) {
            Hide();
		}

        /// <summary>
        /// Stops and drops the timer without hiding the banner; StartCountdown can start a new one
        /// later.
        /// </summary>
        public void StopCountdown() {
            if (timer != null) {
                timer.Stop();
                timer = null;
            }
        }
    }
}
