/*
 * Drives the meeting window's top bar. It sets itself as DataContext and exposes change-notifying
 * string properties for icons, tooltips, border colors and layout text. Static callbacks from the
 * RTC wrapper and internal events feed the speaker name and network quality, and their control
 * updates are marshalled onto the dispatcher. StartMeetingTiming must run before HideDelay(true),
 * because it creates both the per-second clock timer and the auto-hide countdown timer. Layout and
 * full-screen clicks are not acted on here: they go out through MeetingHeadBarEvent.SwitchModel
 * with codes 0, 1 and 2.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using lansaTor.Controllers;
using lansaTor.Layout;
using lansaTor.XrtcWrapper;
using log4net;

namespace lansaTor.Controlbar
{
    /// <summary>
    /// MeetingHeadBar.xaml 的交互逻辑
    /// </summary>
    public partial class MeetingHeadBar : UserControl, INotifyPropertyChanged
    {
        string _fullScreenSource = "/Resources/svg/fullScreen.svg";
        string _fullScreenTipText = "全屏";
        string _borderColorSpeaker = "#1e64ff";
        string _borderColorGrid = "#1e64ff";
        string _layoutIconSource = "/Resources/svg/grid_icon.svg";
        string _layoutArrowIconSource = "/Resources/svg/arrow_down.svg";
        string _layoutText = "宫格视图";
        string _layoutTextColor = "#DBFFFFFF";
        string _netWorkQualityToolTips = "网络状态：良好";

        /// <summary>
        /// Account id of the last reported speaker; null or empty means nobody is speaking, and
        /// name changes are applied only for this id.
        /// </summary>
        private string _currentSpeaker;

        private readonly BitmapImage _gridUnSelectImage;
        private readonly BitmapImage _gridSelectImage;
        private readonly BitmapImage _speechUnSelectImage;
        private readonly BitmapImage _speechSelectImage;

        private static readonly ILog Log = LogManager.GetLogger(typeof(MeetingHeadBar));

        /// <summary>
        /// Seconds left before the bar auto-hides; HideDelay(true) resets it to 3 and the
        /// System.Timers timer decrements it.
        /// </summary>
        private int countdown = 3;
        /// <summary>
        /// Elapsed meeting time in milliseconds, seeded from the main window and advanced by 1000
        /// on each clock tick.
        /// </summary>
        private long meetingTime;
        private Timer? meetingTimer;
        /// <summary>
        /// Time in milliseconds (DateTime ticks divided by TicksPerMillisecond) at which the
        /// meeting-info popup last closed, used to ignore the click that closed it.
        /// </summary>
        private long _lastInfoPopCloseTime = 0;
        /// <summary>
        /// Auto-hide countdown timer, created by InitTimer from StartMeetingTiming and null until
        /// then.
        /// </summary>
        private System.Timers.Timer? timer;

        public MeetingHeadBar()
        {
            InitializeComponent();

            // The control is its own binding source, so the XAML bindings read the properties
            // below.
            DataContext = this;

            this.Loaded += Window_Loaded;

            this.SizeChanged += this.ControlSizeChanged;

            // These static events keep a reference to this control through the handlers for as
            // long as they stay subscribed.
            XRTCCallbackEvents.OnLocalNetworkQuality += OnLocalNetworkQualityChange;
            XRTCCallbackEvents.OnSpeakingUserChange += OnSpeakingUserChange;
            InternalEvents.UserNameChanged += OnUserNameChanged;

            _gridUnSelectImage = new BitmapImage();
            _gridUnSelectImage.BeginInit();
            _gridUnSelectImage.UriSource = new Uri("pack://application:,,,/Resources/png/grid_unselect.png");
            _gridUnSelectImage.EndInit();

            _gridSelectImage = new BitmapImage();
            _gridSelectImage.BeginInit();
            _gridSelectImage.UriSource = new Uri("pack://application:,,,/Resources/png/grid_select.png");
            _gridSelectImage.EndInit();

            _speechUnSelectImage = new BitmapImage();
            _speechUnSelectImage.BeginInit();
            _speechUnSelectImage.UriSource = new Uri("pack://application:,,,/Resources/png/speech_unselect.png");
            _speechUnSelectImage.EndInit();

            _speechSelectImage = new BitmapImage();
            _speechSelectImage.BeginInit();
            _speechSelectImage.UriSource = new Uri("pack://application:,,,/Resources/png/speech_select.png");
            _speechSelectImage.EndInit();

            // Recording the close time lets the mouse-up handler ignore a click that arrives right
            // after the popup closed.
            MeetingInfoPop.Closed += MeetingInfoPopClosed;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged so bindings to the named property refresh.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 设置全屏或者退出全屏状态的icon和tip
        /// </summary>
        /// <param name="isFullScreen">是否全屏状态</param>
        private void SetFullScreenState(bool isFullScreen)
        {
            // Swaps icon and tooltip between the enter and exit variants; called from SetFullState
            // and from HideDelay(true).
            if (isFullScreen)
            {
                FullScreenSource = "/Resources/svg/fullScreen_exit.svg";
                FullScreenTipText = "退出全屏模式";
            }
            else
            {
                FullScreenSource = "/Resources/svg/fullScreen.svg";
                FullScreenTipText = "进入全屏模式";
            }
        }

        public string FullScreenSource
        {
            get { return _fullScreenSource; }
            set
            {
                _fullScreenSource = value;
                OnPropertyChanged(nameof(FullScreenSource));
            }
        }

        public string FullScreenTipText
        {
            get { return _fullScreenTipText; }
            set
            {
                _fullScreenTipText = value;
                OnPropertyChanged(nameof(FullScreenTipText));
            }
        }

        public string BorderColorSpeaker
        {
            get { return _borderColorSpeaker; }
            set
            {
                _borderColorSpeaker = value;
                OnPropertyChanged(nameof(BorderColorSpeaker));
            }
        }

        public string BorderColorGrid
        {
            get { return _borderColorGrid; }
            set
            {
                _borderColorGrid = value;
                OnPropertyChanged(nameof(BorderColorGrid));
            }
        }

        public string LayoutIconSource
        {
            get { return _layoutIconSource; }
            set
            {
                _layoutIconSource = value;
                OnPropertyChanged(nameof(LayoutIconSource));
            }
        }

        public string LayoutArrowIconSource
        {
            get { return _layoutArrowIconSource; }
            set
            {
                _layoutArrowIconSource = value;
                OnPropertyChanged(nameof(LayoutArrowIconSource));
            }
        }

        public string LayoutText
        {
            get { return _layoutText; }
            set
            {
                _layoutText = value;
                OnPropertyChanged(nameof(LayoutText));
            }
        }

        public string LayoutTextColor
        {
            get { return _layoutTextColor; }
            set
            {
                _layoutTextColor = value;
                OnPropertyChanged(nameof(LayoutTextColor));
            }
        }

        public string NetWorkQualityToolTips
        {
            get { return _netWorkQualityToolTips; }
            set
            {
                // Notification is raised only on a real change, so repeated quality callbacks with
                // the same level do not trigger binding updates.
                if (_netWorkQualityToolTips != value)
                {
                    _netWorkQualityToolTips = value;
                    OnPropertyChanged(nameof(NetWorkQualityToolTips));
                }
            }
        }

        void ControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Log.Debug($"ControlSizeChanged:{ActualWidth}");
            try
            {
                // On every resize the full-screen state is re-read from the main window and
                // reapplied, which also makes the bar visible and stops any pending auto-hide;
                // errors are logged instead of escaping the event.
                SetFullState(MainWindow.Instance().fullScreen);
            }
            catch (Exception ex)
            {
                Log.Error("SetFullState出错，" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 更新说话人昵称
        /// </summary>
        /// <param name="accountId">人员账号</param>
        /// <param name="name">人员昵称</param>
        private void OnUserNameChanged(string accountId, string name)
        {
            // Only a rename of the current speaker matters; with no speaker set the event is
            // ignored.
            if (!string.IsNullOrEmpty(_currentSpeaker))
            {
                if (accountId == _currentSpeaker)
                {
                    string fullname = "";
                    // Names longer than 16 characters are cut to the first 16 plus "...", so a
                    // 20-character name shows 16 characters then the ellipsis; this is the same
                    // rule as in OnSpeakingUserChange.
                    if (name.Length > 16)
                    {
                        fullname = "正在说话：" + name.Substring(0, 16) + "...";
                    }
                    else
                    {
                        fullname = "正在说话：" + name;
                    }
                    ShowCurrentSpeaker(fullname);
                }
            }
        }

        /// <summary>
        /// 更新说话人
        /// </summary>
        /// <param name="userId">说话人Id</param>
        private void OnSpeakingUserChange(string userId)
        {
            // A repeat report for the same speaker is ignored, so the label is not rewritten on
            // every callback.
            if (userId.Equals(_currentSpeaker))
            {
                Log.Debug("还是之前的说话人，不变更");
                return;
            }

            // The id is stored before the attendee lookup, so a later OnUserNameChanged can still
            // fill in the name if the attendee is unknown or nameless now.
            _currentSpeaker = userId;

            // An empty id means no one is speaking, and the label shows only the prefix.
            if (string.IsNullOrEmpty(userId))
            {
                ShowCurrentSpeaker("正在说话：");
                return;
            }
            // If the attendee is not found or has an empty name, only the prefix is shown.
            var user = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(userId);
            Log.Debug("OnSpeakingUserChange -- " + user?.name + " -- " + user?.accountId);
            if (user != null)
            {
                Log.Debug("OnSpeakingUserChange name -- " + user.name);
                if (string.IsNullOrEmpty(user.name))
                {
                    ShowCurrentSpeaker("正在说话：");
                    return;
                }

                string fullname;
                if (user.name.Length > 16)
                {
                    fullname = "正在说话：" + user.name.Substring(0, 16) + "...";
                }
                else
                {
                    fullname = "正在说话：" + user.name;
                }
                ShowCurrentSpeaker(fullname);
            }
            else
            {
                ShowCurrentSpeaker("正在说话：");
            }
        }

        private void ShowCurrentSpeaker(string name)
        {
            // Runs on the UI thread at ContextIdle priority, so the text is set after pending
            // higher-priority work whichever thread raised the event.
            this.Dispatcher.InvokeAsync(() =>
            {
                Log.Debug("更新说话人：" + name);
                SpeakerName.Text = name;
            }, DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Maps the level to a tooltip: 3, 2 and 1 each get their own text, 0 and -1 share the
        /// disconnected text, and any other value gives an empty tooltip.
        /// </summary>
        private void OnLocalNetworkQualityChange(int quality)
        {
            if (quality == 3)
            {
                NetWorkQualityToolTips = "网络状态：良好";
            }
            else if (quality == 2)
            {
                NetWorkQualityToolTips = "网络状态：一般";
            }
            else if (quality == 1)
            {
                NetWorkQualityToolTips = "网络状态：差";
            }
            else if (quality == 0)
            {
                NetWorkQualityToolTips = "网络状态：断开";
            }
            else if (quality == -1)
            {
                NetWorkQualityToolTips = "网络状态：断开";
            }
            else
            {
                NetWorkQualityToolTips = String.Empty;
            }
            // The icon is updated on the UI thread and only for -1, 1, 2 and 3; a level of 0 or
            // any other value keeps the previous icon while the tooltip still changes.
            this.Dispatcher.InvokeAsync(() =>
            {
                if (quality == -1)
                {
                    NetQuality.Source = new Uri("/Resources/svg/network_signal_level_0.svg", UriKind.Relative);
                }
                else if (quality == 1)
                {
                    NetQuality.Source = new Uri("/Resources/svg/network_signal_level_1.svg", UriKind.Relative);
                }
                else if (quality == 2)
                {
                    NetQuality.Source = new Uri("/Resources/svg/network_signal_level_2.svg", UriKind.Relative);
                }
                else if (quality == 3)
                {
                    NetQuality.Source = new Uri("/Resources/svg/network_signal_level_3.svg", UriKind.Relative);
                }
            }, DispatcherPriority.ContextIdle);
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (GlobalMeetingInfo.Meeting != null)
            {
                // The meeting number is filled in once on load, and only when meeting info already
                // exists.
                Pmi.Text = "会议号：" + GlobalMeetingInfo.Meeting.Pmi;
            }
        }

        public void StartMeetingTiming()
        {
            // Starts from the main window's meeting time, so the clock continues from the elapsed
            // time instead of zero.
            meetingTime = MainWindow.Instance().GetMeetingTime();

            // The threading timer has due time 0, so it fires at once and then every 1000 ms; the
            // first tick therefore already adds a second.
            meetingTimer = new Timer((s) =>
            {
                meetingTime = meetingTime + 1000;

                // Elapsed milliseconds are read as an offset from the Unix epoch so the time
                // format yields the duration: 3,725,000 ms shows 01:02:05, and 125,000 ms shows
                // 02:05 because the hour part is 0.
                var meetingDateTime = DateTimeOffset.FromUnixTimeMilliseconds(meetingTime).DateTime;
                // Invoke blocks the timer thread until the UI has updated the text at Background
                // priority.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ClockText.Text = meetingDateTime.Hour > 0 ? meetingDateTime.ToString("HH:mm:ss") : meetingDateTime.ToString("mm:ss");
                }, DispatcherPriority.Background);
            }, null, 0, 1000);
            // The auto-hide timer is created here, so HideDelay(true) needs this method to have
            // run first.
            InitTimer();
        }

        /// <summary>
        /// Returns the clock's elapsed milliseconds, which stop advancing after StopTiming.
        /// </summary>
        public long GetCurrentTime()
        {
            return meetingTime;
        }

        public void StopTiming()
        {
            // Stops only the clock; the auto-hide timer is left as it is.
            meetingTimer?.Dispose();
        }

        private void DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double click sends the full-screen request (code 2), the same request the
            // full-screen button sends.
            if (e.ClickCount == 2)
            {
                e.Handled = true;

                MeetingHeadBarEvent.SwitchModel(2);
            }
        }

        private void MeetingInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled keeps it from bubbling to handlers on parent elements.
            e.Handled = true;
        }
        private void MeetingInfo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // Within 200 ms of the popup closing, the mouse-up is taken as the click that closed
            // it and does not reopen it.
            if (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - _lastInfoPopCloseTime < 200)
            {
                Log.Info("会议信息弹框刚刚才关闭");
                return;
            }
            // Popup content is refreshed before each opening.
            InvitePopupView.UpdateMeetingInfoPopup(MeetingInfoPop);
            MeetingInfoPop.IsOpen = true;

        }
        void MeetingInfoPopClosed(object sender, EventArgs e)
        {
            _lastInfoPopCloseTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            Log.Debug($"meetingInfoPop is open : {MeetingInfoPop.IsOpen}");
        }

        /// <summary>
        /// Entering full screen shows the exit icon and restarts a 3-second countdown, after which
        /// the bar collapses if the main window is maximized; leaving full screen stops the
        /// countdown and shows the bar.
        /// </summary>
        internal void HideDelay(bool hide)
        {
            if (hide)
            {
                // 进入全屏
                SetFullScreenState(true);
                // Resetting here makes each call wait the full three ticks.
                countdown = 3;
                timer.Start();
            }
            else
            {
                // 退出全屏
                timer?.Stop();
                Visibility = Visibility.Visible;
            }
        }

        private void InitTimer()
        {
            // 创建定时器，间隔为1秒
            timer = new System.Timers.Timer(1000);  // 每秒执行一次
            // Runs on a thread-pool thread each second; after 3 ticks the countdown reaches 0, the
            // bar is collapsed through the dispatcher, and the timer stops until HideDelay(true)
            // starts it again.
            timer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
            {
                // 更新倒计时
                countdown--;

                // 当倒计时为0时停止定时器
                if (countdown <= 0)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The bar is hidden only when the main window is maximized; otherwise it
                        // stays visible although the countdown ended.
                        if (MainWindow.Instance().WindowState == WindowState.Maximized)
                        {
                            Visibility = Visibility.Collapsed;
                        }
                    });
                    timer.Stop();  // 停止定时器
                }
            };
        }

        private void OnClickFullScreen(object sender, MouseButtonEventArgs e)
        {
            Log.Info("点击了全屏按钮");
            e.Handled = true;
            // Code 2 requests the full-screen toggle.
            MeetingHeadBarEvent.SwitchModel(2);
        }

        /// <summary>
        /// Highlights the active layout's border with the accent color, dims the other, and sets
        /// icon and text; any mode other than Grid or Speech throws.
        /// </summary>
        internal void UpdateLayoutButton(VideoLayoutManager.LayoutMode layoutMode)
        {
            switch (layoutMode)
            {
                case VideoLayoutManager.LayoutMode.Grid:
                    BorderColorSpeaker = "#40000000";
                    BorderColorGrid = "#1e64ff";
                    LayoutIconSource = "/Resources/svg/grid_icon.svg";
                    LayoutText = "宫格视图";
                    break;

                case VideoLayoutManager.LayoutMode.Speech:
                    LayoutIconSource = "/Resources/svg/speaker_icon.svg";
                    BorderColorSpeaker = "#1e64ff";
                    BorderColorGrid = "#40000000";
                    LayoutText = "演讲者视图";
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(layoutMode), layoutMode, null);
            }
        }

        /// <summary>
        /// 全屏状态下延迟执行，会议布局点击下延迟执行
        /// </summary>
        /// <param name="fullScreen"></param>
        public void SetFullState(bool fullScreen)
        {
            // Deferred to ApplicationIdle so it runs after layout work; it first cancels auto-hide
            // and shows the bar, then sets the icon for the given state.
            Dispatcher.InvokeAsync(() =>
            {
                HideDelay(false);
                SetFullScreenState(fullScreen);
                Log.Debug($"FullScreenState宽度：{FullScreenState.ActualWidth}");
            }, DispatcherPriority.ApplicationIdle);
        }

        private void OnClickFullScreenDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the press keeps it from reaching parent handlers such as the double-click
            // toggle.
            e.Handled = true;
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The layout menu opens only when nobody is sharing and no focus user is set, matching
            // the disabled look applied by UpdateShareState and UpdateFocusState.
            if (string.IsNullOrEmpty(GlobalMeetingInfo.Meeting.sharingAid) && string.IsNullOrEmpty(GlobalMeetingInfo.Meeting.FocusUser))
            {
                SwitchLayoutPopup.IsOpen = true;
            }
        }

        private void SwitchBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Grid sends code 0 and speaker sends code 1; the popup then closes whichever element
            // raised the event.
            if (Equals(sender, GridLayoutBorder))
            {
                Log.Info("点击了切换到宫格模式");
                e.Handled = true;
                MeetingHeadBarEvent.SwitchModel(0);
            }
            else if (Equals(sender, SpeakerLayoutBorder))
            {
                Log.Info("点击了切换到演讲者模式");
                e.Handled = true;
                MeetingHeadBarEvent.SwitchModel(1);
            }

            SwitchLayoutPopup.IsOpen = false;
        }

        public void UpdateShareState(bool isSharing)
        {
            // Invoke runs synchronously on the UI thread; this method and UpdateFocusState write
            // the same properties, so the later call decides the button's look.
            Dispatcher.Invoke(() =>
            {
                SwitchLayoutBorder.ToolTip = isSharing ? "共享模式下无法切换视图" : null;
                // Removing the style drops the hover effect while disabled; otherwise the
                // CustomHoverBorder resource is restored.
                SwitchLayoutBorder.Style = isSharing ? null : (Style)Resources["CustomHoverBorder"];
                LayoutIconSource = isSharing ? "/Resources/svg/speaker_icon_disable.svg" : "/Resources/svg/speaker_icon.svg";
                LayoutArrowIconSource = isSharing ? "/Resources/svg/arrow_down_disable.svg" : "/Resources/svg/arrow_down.svg";
                LayoutTextColor = isSharing ? "#42FFFFFF" : "#FFFFFF";
            });
        }

        /// <summary>
        /// Same visual switch as UpdateShareState, with the focus-mode tooltip; calling it with no
        /// argument restores the enabled look.
        /// </summary>
        public void UpdateFocusState(bool isFocus = false)
        {
            Dispatcher.Invoke(() =>
            {
                SwitchLayoutBorder.ToolTip = isFocus ? "焦点视频模式下无法切换视图" : null;
                SwitchLayoutBorder.Style = isFocus ? null : (Style)Resources["CustomHoverBorder"];
                LayoutIconSource = isFocus ? "/Resources/svg/speaker_icon_disable.svg" : "/Resources/svg/speaker_icon.svg";
                LayoutArrowIconSource = isFocus ? "/Resources/svg/arrow_down_disable.svg" : "/Resources/svg/arrow_down.svg";
                LayoutTextColor = isFocus ? "#42FFFFFF" : "#FFFFFF";
            });
        }
    }
}
