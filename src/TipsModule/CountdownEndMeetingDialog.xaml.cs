/*
 * Runs an end-of-meeting countdown window held as a single, lazily created instance. A
 * meeting-time response sets the elapsed time and, the first time only, starts a one-second timer
 * that advances it. Once the elapsed time reaches the configured reminder time, a second
 * one-second timer counts down to the configured limit, which is one day when unset. Each
 * countdown tick updates and shows this window while isNeedShow holds, and pops a last-minute
 * dialog for hosts in the final 60 seconds. At zero it sends OVER, closes the main window and
 * stops both timers. Either button hides the window and stops further reminders.
 */
using lansaTor.Controllers;
using lansaTor.Models;
using lansaTor.Utils;
using log4net;
using System;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;

namespace lansaTor.TipsModule
{
    public partial class CountdownEndMeetingDialog:Window
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(CountdownEndMeetingDialog));

        /// <summary>
        /// Guards creation inside GetInstance's double-checked lock.
        /// </summary>
        private static readonly object lockObject = new object();
        
        private int countdown;

        private static CountdownEndMeetingDialog instance;

        // 会议开始后的时长，单位：毫秒
        private long meetingTime;
        private System.Timers.Timer meetingTimer;
        /// <summary>
        /// Set on the first tick that crosses the reminder time, so StartCountdown runs only once.
        /// Timer ticks run on thread-pool threads, which is why the field is volatile.
        /// </summary>
        private volatile bool isStartCountdownEndMeetingDialog;

        /// <summary>
        /// Raised by the Countdown setter for both Countdown and CountdownText, serving bindings
        /// that go through DataContext = this.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Countdown is in seconds. For example, 90061 splits into 1 day, 1 hour, 1 minute and 1
        /// second.
        /// </summary>
        private int Days { get { return Countdown / (24 * 3600); } }

        private int Hours { get { return (Countdown / 3600) % 24; } }

        private int Minutes { get { return (Countdown / 60) % 60; } }

        private int Seconds { get { return Countdown % 60; } }

        private string CountdownText
        {
            get
            {
                // Uses the largest unit present. For example, 3600 gives the hours-only text, 3725
                // gives 1 hour 2 minutes 5 seconds, and 59 gives seconds only. The day form always
                // prints all four units.
                if (Countdown >= 24 * 3600)
                {
                    return $"你的会议将在{Days}天{Hours}小时{Minutes}分钟{Seconds}秒后结束";
                }

                if (Countdown >= 3600)
                {
                    if (Minutes == 0 && Seconds == 0)
                    {
                        return $"你的会议将在{Hours}小时后结束";
                    }

                    return $"你的会议将在{Hours}小时{Minutes}分钟{Seconds}秒后结束";
                }

                if (Countdown >= 60)
                {
                    if (Seconds == 0)
                    {
                        return $"你的会议将在{Minutes}分钟后结束";
                    }

                    return $"你的会议将在{Minutes}分钟{Seconds}秒后结束";
                }

                return $"你的会议将在{Seconds}秒后结束";
            }
        }

        /// <summary>
        /// Cleared by either button. After that no reminder window appears, but a countdown that is
        /// already running still ends the meeting at zero.
        /// </summary>
        private volatile bool isNeedShow = true;

        /// <summary>
        /// Private so that instances come only from GetInstance. The subscription to meeting-time
        /// responses lasts as long as the singleton.
        /// </summary>
        private CountdownEndMeetingDialog()
        {
            InitializeComponent();
            DataContext = this;
            Loaded += NormalTips_Loaded;
            MessageEvents.OnRspQueryMeetingTimeEvent += OnRspQueryMeetingTime;
        }

        public static CountdownEndMeetingDialog GetInstance()
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new CountdownEndMeetingDialog();
                    }
                }
            }

            return instance;
        }

        private void NormalTips_Loaded(object sender, RoutedEventArgs e)
        {
            SetWindowLocation();
        }

        /// <summary>
        /// 动态设置窗口位置
        /// </summary>
        private void SetWindowLocation()
        {
            // Only the vertical position follows the main window, and Left is left as it was. If
            // no MainWindow is open, the position stays unchanged.
            Window mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            if (mainWindow != null)
            {
                Top = mainWindow.Top;
            }
        }

        public int Countdown
        {
            get => countdown;
            set
            {
                countdown = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Countdown"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CountdownText"));
            }
        }


        private void OnRspQueryMeetingTime(object sender, MessageEventArgs e)
        {
            // Each response overwrites the elapsed time. A timer is created only when none exists,
            // so later responses re-sync the count without adding a second timer.
            meetingTime = e.data["time"];
            _log.Debug($"OnRspQueryMeetingTime,meetingTime:{meetingTime}");
            if (meetingTimer == null)
            {
                StartMeetingTiming();
            }
        }

        /// <summary>
        /// 开始会议计时
        /// </summary>
        public void StartMeetingTiming()
        {
            meetingTimer = new System.Timers.Timer();
            meetingTimer.Elapsed += (object sender, ElapsedEventArgs e) =>
            {
                meetingTime += 1000;
                // The reminder time is in seconds and the elapsed time in milliseconds. With
                // ConfigMeetingRemindTime 300, the countdown starts on the tick where meetingTime
                // reaches 300000. A reminder time of 0 disables the countdown entirely.
                if (isNeedShow && GlobalMeetingInfo.Meeting.ConfigMeetingRemindTime != 0 && meetingTime >= GlobalMeetingInfo.Meeting.ConfigMeetingRemindTime * 1000 && !isStartCountdownEndMeetingDialog)
                {
                    isStartCountdownEndMeetingDialog = true;
                    StartCountdown();
                }
            };
            meetingTimer.Interval = 1000; // 1s循环一次
            meetingTimer.Start();
        }

        private void StartCountdown()
        {
            var limitTime = GlobalMeetingInfo.Meeting.ConfigMeetingLimitTime;
            // The limit is in seconds. For example, a limit of 3600 and meetingTime 3300000 ms
            // give Countdown = (3600000 - 3300000) / 1000 = 300.
            if (limitTime == 0) { limitTime = 86400; }//如果没有配置限制时长则默认为一天86400s
            Countdown = (int)((limitTime * 1000) - meetingTime) / 1000;
            _log.Debug($"倒计时时长{Countdown}, limitTime:{limitTime}, meetingTime:{meetingTime}");
            // The meeting is already past its limit, so only the elapsed-time timer is stopped and
            // no countdown timer is started.
            if (Countdown < 0)
            {
                meetingTimer.Stop();
                return;
            }

            // This Elapsed handler runs off the UI thread, so every window access below goes
            // through Application.Current.Dispatcher.
            var timer = new Timer(1000);
            timer.Elapsed += (object sender, ElapsedEventArgs e) =>
            {
                // During the final 60 seconds a host's last-minute dialog gets new text on every
                // tick. It is shown only when it has not ended, was not closed by the user and is
                // not already visible.
                if (Countdown <= 60)
                {
                    // 主持人&联席主持人:显示倒计时，仅窗口置顶，不抢占焦点
                    var attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
                    if (attendee != null)
                    {
                        if (RoleEnumHelper.IsHost(attendee.role))
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                var dialog  = LastOneMinuteCountdownEndMeetingDialog.GetInstance();
                                // The %s placeholder is rewritten to {0} before formatting, so 45
                                // remaining seconds puts 45 into the text.
                                dialog.MsgTextBlock.Text = string.Format("会议将在%ss后结束".Replace("%s", "{0}"), Countdown);
                                // 未端会议并且窗口未显示显示而且没有关闭的情况为手动关闭
                                if(!dialog.IsEnd && !dialog.isClosed && dialog.Visibility!= Visibility.Visible)
                                dialog.ShowDialog();//弹窗
                            });
                        }
                    }
                }

                if (Countdown == 0)
                {

                    // Defaults to the limit-reached reason. A host whose countdown hits zero
                    // reports the host-ended reason instead.
                    int reason = 2;
                    var attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
                    if (attendee != null)
                    {
                        if (RoleEnumHelper.IsHost(attendee.role))
                        {
                            reason = 1; // 1 主持人结束会议 2 达到限制时长
                        }
                    }
                    ErrorCode errorCode = ErrorCode.CountdownEndMeeting; // 达到限制时长，自动结会
                    CommandController.SendCommand(new CommandArgs
                    {
                        command = "OVER",
                        data = new { reason = reason, error_info = errorCode.Description }
                    }, false);
                    InternalEvents.TriggerMainWindowClose(errorCode, false);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Hide();
                    });

                    timer.Stop();
                    meetingTimer.Stop();
                }

                // While isNeedShow is true, every tick writes the text directly, reassigns
                // MainWindow as owner and calls Show.
                if (isNeedShow)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // 更新弹窗里的时间显示
                        TimeText.Text = CountdownText;
                        Owner = MainWindow.Instance();
                        Show();
                    });
                }
                // The decrement happens after the checks, so the first tick displays the value
                // computed in StartCountdown and the zero branch runs on the tick where Countdown
                // equals 0.
                Countdown--;
            };
            timer.Start();
        }

        private void Btn_Know_Close(object sender, MouseButtonEventArgs e)
        {
            // Returns focus to the main window before hiding. The countdown timer keeps running.
            MainWindow.Instance().ActivateWindow();
            isNeedShow = false;
            Hide();
        }

        private void Btn_End_Meeting_Close(object sender, MouseButtonEventArgs e)
        {
            // Ends the meeting at once as the host: sends OVER with reason 1 and HostEndedMeeting,
            // then asks the main window to close.
            isNeedShow = false;
            ErrorCode errorCode = ErrorCode.HostEndedMeeting;
            CommandController.SendCommand(new CommandArgs
            {
                command = "OVER",
                data = new { reason = 1, error_info = errorCode.Description }
            }, false);
            InternalEvents.TriggerMainWindowClose(errorCode, false);
            Hide();
        }
    }
}
