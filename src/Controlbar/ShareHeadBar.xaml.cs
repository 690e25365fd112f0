/*
 * Drives a topmost toolbar window that is hidden from the taskbar and shown at the top of the
 * primary screen while the local user shares their screen. It mirrors mic, camera, network,
 * attendee, caption and share state, and offers the meeting actions. The constructor subscribes
 * handlers to static RTC callback, message and internal events, and Window_UnLoaded removes those
 * subscriptions again. Handlers that may be raised off the UI thread reach the controls through
 * the Dispatcher. Clicks mostly forward to shared singletons such as LocalStateManagement,
 * GlobalMeetingInfo, XRTCApi, CommandController and MainWindow rather than keeping state here. The
 * stop button, the capture-stopped and capture-failed callbacks and the CloseShare internal event
 * all funnel into CloseShare, which stops capture, clears the local sharing flag and closes the
 * window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using System.Timers;
using lansaTor.ChatModule;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.InviteModule;
using lansaTor.Members;
using lansaTor.Models;
using lansaTor.ScreenShare;
using lansaTor.SettingModule;
using lansaTor.TipsModule;
using lansaTor.XrtcWrapper;
using MessageBox = System.Windows.MessageBox;

namespace lansaTor.Controlbar
{
    public partial class ShareHeadBar : Window, INotifyPropertyChanged
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ShareHeadBar));

        /// <summary>
        /// Static brushes are shared by every instance and used for the end-meeting button's hover
        /// states and the share-state label. Each Color is parsed once from its hex string when the
        /// type is first used.
        /// </summary>
        private static readonly Color MouseOverColor = (Color)ColorConverter.ConvertFromString("#ff4754");
        private static readonly SolidColorBrush MouseOverBrush = new SolidColorBrush(MouseOverColor);

        private static readonly Color MouseOverTextColor = (Color)ColorConverter.ConvertFromString("#FFFFFF");
        private static readonly SolidColorBrush MouseOverTextBrush = new SolidColorBrush(MouseOverTextColor);

        private static readonly Color MouseLeaveColor = (Color)ColorConverter.ConvertFromString("#00000000");
        private static readonly SolidColorBrush MouseLeaveBackground = new SolidColorBrush(MouseLeaveColor);

        private static readonly Color MouseLeaveBrushColor = (Color)ColorConverter.ConvertFromString("#ff453a");
        private static readonly SolidColorBrush MouseLeaveBrush = new SolidColorBrush(MouseLeaveBrushColor);

        private static readonly Color MouseLeaveTextColor = (Color)ColorConverter.ConvertFromString("#FFFF453A");
        private static readonly SolidColorBrush MouseLeaveTextBrush = new SolidColorBrush(MouseLeaveTextColor);

        /// <summary>
        /// Share-state label colors: ScreenCapturePaused applies the pause brush to the text and
        /// the border, and ScreenCaptureResumed applies the resume brush.
        /// </summary>
        private static readonly Color PauseTextColor = (Color)ColorConverter.ConvertFromString("#FF7700");
        private static readonly SolidColorBrush PauseTextBrush = new SolidColorBrush(PauseTextColor);

        private static readonly Color ResumeTextColor = (Color)ColorConverter.ConvertFromString("#13C25F");
        private static readonly SolidColorBrush ResumeTextBrush = new SolidColorBrush(ResumeTextColor);

        /// <summary>
        /// Set by WinPreviewKeyDown on Alt or F4 and cleared only on Alt key-up. An F4 that arrives
        /// while it is set is swallowed, so Alt+F4 cannot close the bar.
        /// </summary>
        private bool _altKeyDown; //解决红米笔记本上按alt+f4依然能关闭app的问题
        /// <summary>
        /// Times in milliseconds (DateTime.Now.Ticks / 10000, since a tick is 100 ns) when the
        /// audio and camera popups last closed. The Show*Popup handlers ignore clicks that come
        /// within 200 ms of these.
        /// </summary>
        private long _lastAudioPopCloseTime;
        private long _lastCameraPopCloseTime;
        /// <summary>
        /// Millisecond time of the last accepted participant-button click.
        /// Participant_MouseLeftButtonUp uses it to drop repeat clicks; rejected clicks do not move
        /// it.
        /// </summary>
        private long _lastClickTime;
        /// <summary>
        /// Guards ShowSettingWindow so only one settings dialog opened there is up at a time. Each
        /// such window's Closed handler resets it.
        /// </summary>
        private bool isSettingWindowOpen;
        /// <summary>
        /// Elapsed meeting time in milliseconds. It is seeded from MainWindow and advanced by 1000
        /// on each tick of _meetingTimer, a System.Timers.Timer whose Elapsed event runs on a
        /// thread-pool thread.
        /// </summary>
        private long _meetingTime;
        private Timer _meetingTimer;
        /// <summary>
        /// Network status text bound from XAML. DataContext is this window, and the setter raises
        /// PropertyChanged so bindings refresh when OnLocalNetworkQualityChange assigns a new
        /// string.
        /// </summary>
        public string NetWorkQualityR
        {
            get { return _netWorkQualityR; }
            set
            {
                _netWorkQualityR = value;
                OnPropertyChanged("NetWorkQualityR");
            }
        }
        /// <summary>
        /// Starts at the "good" status text until the first quality callback arrives.
        /// </summary>
        private string _netWorkQualityR = "网络状态：良好";
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with this window as the sender; does nothing when no binding has
        /// subscribed.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Last volume pushed to MicVolume. The -1 start value makes the first callback differ from
        /// it, so that callback is applied.
        /// </summary>
        private int _currentVolume = -1;

        /// <summary>
        /// 上次关闭字幕设置弹框时间
        /// </summary>
        private long _lastCaptionPopCloseTime;

        /// <summary>
        /// The same 200 ms window applies both to caption toggle clicks and to reopening the
        /// caption settings popup.
        /// </summary>
        private const int CaptionClickInterval = 200; //字幕连续点击时间间隔
        /// <summary>
        /// DateTime.MinValue makes the first caption click always pass the interval check.
        /// </summary>
        private DateTime _lastClickCaptionTime = DateTime.MinValue;

        /// <summary>
        /// Lock confirmation dialog opened by InviteHBtn. It is kept so that ShowInviteH323, its
        /// confirm action, can close it before showing the H.323 window.
        /// </summary>
        private LockHostTips _tips;

        /// <summary>
        /// A static event holds a reference to each handler's target, so the subscriptions below
        /// are removed again in Window_UnLoaded; otherwise the window would stay reachable after it
        /// is gone.
        /// </summary>
        public ShareHeadBar()
        {
            InitializeComponent();
            DataContext = this;
            Loaded += Window_Loaded;
            Unloaded += Window_UnLoaded;
            Closing += Window_Closing;
            SizeChanged += Window_SizeChanged;

            // Keeps the bar above the shared content and out of the taskbar.
            Topmost = true;
            ShowInTaskbar = false;
            XRTCCallbackEvents.OnLocalAudioMuted += LocalAudioMute;
            XRTCCallbackEvents.OnLocalVideoMuted += LocalCameraMute;
            XRTCCallbackEvents.OnLocalNetworkQuality += OnLocalNetworkQualityChange;
            XRTCCallbackEvents.OnDeviceUpdate += UpdateDeviceCount;
            XRTCCallbackEvents.OnDeviceChange += OnDeviceChange;
            XRTCCallbackEvents.OnScreenCapturePaused += ScreenCapturePaused;
            XRTCCallbackEvents.OnScreenCaptureResumed += ScreenCaptureResumed;
            XRTCCallbackEvents.OnScreenCaptureStoped += ScreenCaptureStoped;
            InternalEvents.AttendeeListChanged += OnAttendeeListChanged;
            MessageEvents.OnNotifyMeetingInfoEvent += OnNotifyMeetingInfo;
            MessageEvents.OnNotifyLockEvent += MessageEvents_OnNotifyLockEvent;
            MessageEvents.OnScreenCaptureFailed += MessageEvents_OnScreenCaptureFailedEvent;
            InternalEvents.ShareScreenStateChanged += OnShareScreenAvailable;
            InternalEvents.UserRoleChanged += OnUserRoleChanged;
            XRTCCallbackEvents.OnDevicePermissionDenied += OnDevicePermissionDenied;
            MessageEvents.OnUpdateWaitingRoomBubbleCountEvent += OnUpdateWaitingRoomBubbleCount;
            InternalEvents.UserRoleChanged += OnUserRoleChanged;
            XRTCCallbackEvents.OnLocalUserVoiceVolume += OnLocalUserVoiceVolume;
            CameraPopup.Closed += CameraPopClosed;
            AudioPopup.Closed += AudioPopClosed;
            CaptionPop.Closed += CaptionSettingPopupClosed;
            InternalEvents.RtcCloseByAudio += OnRtcCloseByAudio;
            InternalEvents.CloseShare += OnCloseShare;
            InternalEvents.ControlCaption += OnCaptionStateChanged;
            InternalEvents.CloseCaptionSetting += OnCloseCaptionSetting;

            // Init dereferences GlobalMeetingInfo.Meeting and StartMeetingTiming calls MainWindow,
            // so both must exist before this window is built. The local attendee is marked as
            // sharing after the handlers are attached, and CloseShare clears the same flag.
            Init();
            StartMeetingTiming();

            GlobalMeetingInfo.Meeting.SetAttendeeSharing(GlobalMeetingInfo.LocalAccountId, true);

            // Applies the current caption state once, so the caption button text is right before
            // any ControlCaption event arrives.
            OnCaptionStateChanged(GlobalMeetingInfo.IsOpenCaption);
        }

        /// <summary>
        /// Queued to the UI thread because the event may be raised elsewhere and CloseShare closes
        /// this window.
        /// </summary>
        private void OnCloseShare()
        {
            Dispatcher.InvokeAsync(CloseShare);
        }

        /// <summary>
        /// Sets the caption button label: the close-caption text while captions are on, the plain
        /// caption text otherwise.
        /// </summary>
        private void OnCaptionStateChanged(bool open)
        {
            Dispatcher.InvokeAsync(() =>
            {
                TxtCaption.Text = open ? "关闭字幕" : "字幕";
            });
        }

        /// <summary>
        /// 收到隐藏字幕设置弹框事件
        /// </summary>
        private void OnCloseCaptionSetting()
        {
            Dispatcher.InvokeAsync(() =>
            {
                CaptionPop.IsOpen = false;
            });
        }


        /// <summary>
        /// Shows or hides the audio tip popup. The popup is closed before its placement changes and
        /// then reopened, because a WPF Popup computes its position when it opens. It is anchored
        /// to InfoPanel when that panel is showing (opacity 1, while the mouse is over the bar) and
        /// to StatusPanel otherwise.
        /// </summary>
        private void OnRtcCloseByAudio(bool close)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (close)
                {
                    if (InfoPanel.Opacity == 1)
                    {
                        AudioDeletionTipsPopup.IsOpen = false;
                        AudioDeletionTipsPopup.HorizontalOffset = -1 * (86);
                        AudioDeletionTipsPopup.PlacementTarget = InfoPanel;
                        AudioDeletionTipsPopup.IsOpen = true;
                    }
                    else
                    {
                        AudioDeletionTipsPopup.IsOpen = false;
                        // Example: a StatusPanel 400 wide gives an offset of (400 − 240) / 2 = 80.
                        AudioDeletionTipsPopup.HorizontalOffset = (StatusPanel.ActualWidth - 240) / 2;
                        AudioDeletionTipsPopup.PlacementTarget = StatusPanel;
                        AudioDeletionTipsPopup.IsOpen = true;
                    }
                }
                else
                {
                    AudioDeletionTipsPopup.IsOpen = false;
                }
            });

        }

        /// <summary>
        /// Reverses Window_Loaded. It detaches the shared tip controls from this window before
        /// giving them back to MainWindow, since a WPF element can have only one parent. It then
        /// removes the static-event and popup handlers added in the constructor and disposes the
        /// mic volume control.
        /// </summary>
        private void Window_UnLoaded(object sender, RoutedEventArgs e)
        {
            TipsDialogControl.Content = null;
            WaitingRoomAttendeeJoinTipsControl.Content = null;
            MainWindow.Instance().TipsDialogControl.Content = TopTipsDialog.GetInstance();
            MainWindow.Instance().WaitingRoomAttendeeJoinTipsControl.Content =
                WaitingRoomAttendeeJoinTips.GetInstance();

            XRTCCallbackEvents.OnLocalAudioMuted -= LocalAudioMute;
            XRTCCallbackEvents.OnLocalVideoMuted -= LocalCameraMute;
            XRTCCallbackEvents.OnLocalNetworkQuality -= OnLocalNetworkQualityChange;
            XRTCCallbackEvents.OnDeviceUpdate -= UpdateDeviceCount;
            XRTCCallbackEvents.OnDeviceChange -= OnDeviceChange;
            XRTCCallbackEvents.OnScreenCapturePaused -= ScreenCapturePaused;
            XRTCCallbackEvents.OnScreenCaptureResumed -= ScreenCaptureResumed;
            XRTCCallbackEvents.OnScreenCaptureStoped -= ScreenCaptureStoped;
            InternalEvents.AttendeeListChanged -= OnAttendeeListChanged;
            MessageEvents.OnNotifyMeetingInfoEvent -= OnNotifyMeetingInfo;
            MessageEvents.OnNotifyLockEvent -= MessageEvents_OnNotifyLockEvent;
            MessageEvents.OnScreenCaptureFailed -= MessageEvents_OnScreenCaptureFailedEvent;
            InternalEvents.ShareScreenStateChanged -= OnShareScreenAvailable;
            InternalEvents.UserRoleChanged -= OnUserRoleChanged;
            XRTCCallbackEvents.OnDevicePermissionDenied -= OnDevicePermissionDenied;
            MessageEvents.OnUpdateWaitingRoomBubbleCountEvent -= OnUpdateWaitingRoomBubbleCount;
            InternalEvents.UserRoleChanged -= OnUserRoleChanged;
            XRTCCallbackEvents.OnLocalUserVoiceVolume -= OnLocalUserVoiceVolume;
            CameraPopup.Closed -= CameraPopClosed;
            AudioPopup.Closed -= AudioPopClosed;
            CaptionPop.Closed -= CaptionSettingPopupClosed;
            InternalEvents.RtcCloseByAudio -= OnRtcCloseByAudio;
            InternalEvents.CloseShare -= OnCloseShare;
            InternalEvents.ControlCaption -= OnCaptionStateChanged;
            InternalEvents.CloseCaptionSetting -= OnCloseCaptionSetting;

            // Disposed after the voice-volume handler is removed above, so no later volume
            // callback writes to it.
            this.MicVolume.Dispose();
        }

        /// <summary>
        /// Fills the static parts of the bar from GlobalMeetingInfo.Meeting: meeting number,
        /// attendee count, participant icon (a lock variant when the meeting is locked), device
        /// state and the host-only watermark panel. UpdateUI later refines the role-based
        /// visibility.
        /// </summary>
        private void Init()
        {
            Pmi.Text = GlobalMeetingInfo.Meeting.Pmi + "" ?? "";
            UpdateMicAndCameraState();
            AttendeeCount.Text = GlobalMeetingInfo.Meeting.Attendees.Count + "" ?? "";
            string source = "/Resources/svg/toolbar_participant.svg";
            if (GlobalMeetingInfo.Meeting.IsLock)
            {
                source = "/Resources/svg/toolbar_participant_lock.svg";
            }

            SvgToolbarParticipant.Source = new Uri(source, UriKind.Relative);
            CheckDeviceEnable();
            WaterMarkPanel.Visibility = GlobalMeetingInfo.IsHost() ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Local-role checks used by the invite actions. Both return false when there is no meeting
        /// or the local account is not in its attendee list, whereas IsAttendee returns true in
        /// those cases.
        /// </summary>
        private bool IsHost()
        {
            if (GlobalMeetingInfo.Meeting == null)
            {
                return false;
            }

            Attendee attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
            if (attendee == null)
            {
                return false;
            }

            return RoleEnumHelper.IsHost(attendee.role);
        }

        private bool IsLianXiHost()
        {
            if (GlobalMeetingInfo.Meeting == null)
            {
                return false;
            }

            Attendee attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
            if (attendee == null)
            {
                return false;
            }

            return RoleEnumHelper.IsLianXiHost(attendee.role);
        }

        /// <summary>
        /// Preview handlers run before the focused element sees the key. While Alt is held, WPF
        /// reports the key as Key.System and puts the real key in SystemKey, so both are checked.
        /// </summary>
        private void WinPreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key key = (e.Key == Key.System) ? e.SystemKey : e.Key; //添加fn判断
            if (key == Key.LeftAlt || key == Key.RightAlt || key == Key.F4)
            {
                _altKeyDown = true;
            }

            if ((key == Key.F4) && _altKeyDown)
            {
                Log.Debug("不响应alt+f4事件");
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only Alt key-up clears the flag; F4 key-up leaves it set.
        /// </summary>
        private void WinPreviewKeyUp(object sender, KeyEventArgs e)
        {
            Key key = (e.Key == Key.System) ? e.SystemKey : e.Key; //添加fn判断
            if (key == Key.LeftAlt || key == Key.RightAlt)
            {
                _altKeyDown = false;
            }
        }



        /// <summary>
        /// Capture failure path: on the UI thread, sets the local sharing status to Stopped and
        /// then to Idle, in that order, then ends the share the same way the stop button does.
        /// </summary>
        private void MessageEvents_OnScreenCaptureFailedEvent(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                Log.Debug("本地共享失败了");
                LocalStateManagement.GetInstance().LocalSharingScreenStatus =LocalStateManagement.SharingScreenStatusEnum.Stopped;
                LocalStateManagement.GetInstance().LocalSharingScreenStatus = LocalStateManagement.SharingScreenStatusEnum.Idle;
                CloseShare();
            });
        }


        private void OnShareScreenAvailable(Attendee attendee)
        {
        }

        /// <summary>
        /// Device count callback: sends camera and mic counts to the matching check; other device
        /// types are ignored here.
        /// </summary>
        private void UpdateDeviceCount(XRTCDeviceType deviceType, int count)
        {
            if (deviceType == XRTCDeviceType.XMediaDeviceTypeCamera)
            {
                CheckCameraEnable(count);
            }
            else if (deviceType == XRTCDeviceType.XMediaDeviceTypeMic)
            {
                CheckMicEnable(count);
            }
        }

        /// <summary>
        /// Rebuilds the mic or speaker list only while the audio popup is open; ShowAudioPopup
        /// fills fresh lists each time it opens the popup. Invoke blocks the calling thread until
        /// the UI thread has updated the list.
        /// </summary>
        private void OnDeviceChange(string deviceId, XRTCDeviceType deviceType, XRTCDeviceState state)
        {
            Dispatcher.Invoke(() =>
                {
                    if (!AudioPopup.IsOpen)
                    {
                        return;
                    }

                    if (deviceType == XRTCDeviceType.XMediaDeviceTypeMic)
                    {
                        AudioControl.SetMicList(ListViewMic);
                    }

                    if (deviceType == XRTCDeviceType.XMediaDeviceTypeSpeaker)
                    {
                        AudioControl.SetSpeakerList(ListViewSpeaker);
                    }
                }
            );
        }

        /// <summary>
        /// Initial device state. A Disable camera status shows the disabled overlay; otherwise the
        /// on/off icon follows IsCameraOpen. A Disable mic status hides every mic icon and shows
        /// the disabled one; otherwise LocalAudioMute picks the icon from IsMicOpen.
        /// </summary>
        private void CheckDeviceEnable()
        {
            if (LocalStateManagement.GetInstance().CameraStatus == LocalStateManagement.CameraStatusEnum.Disable)
            {
                CameraDisable.Visibility = Visibility.Visible;
            }
            else
            {
                CameraDisable.Visibility = Visibility.Collapsed;
                LocalCameraMute(!LocalStateManagement.GetInstance().IsCameraOpen);
            }

            if (LocalStateManagement.GetInstance().MicStatus == LocalStateManagement.MicStatusEnum.Disable)
            {
                SetAllAudioVolumesHide();
                GridAudioDisable.Visibility = Visibility.Visible;
            }
            else
            {
                LocalAudioMute(!LocalStateManagement.GetInstance().IsMicOpen);
            }
        }

        /// <summary>
        /// A count of zero or less shows the disabled overlay. Otherwise the camera icon follows
        /// the local attendee's openCamera flag, and shows off when the local attendee is not
        /// found.
        /// </summary>
        private void CheckCameraEnable(int count)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Log.Debug($"检查摄像头数量：{count}");
                if (count <= 0)
                {
                    CameraDisable.Visibility = Visibility.Visible;
                }
                else
                {
                    CameraDisable.Visibility = Visibility.Collapsed;
                    Attendee attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
                    if (attendee != null)
                    {
                        LocalCameraMute(!attendee.openCamera);
                    }
                    else LocalCameraMute(true);
                }
            });
        }

        /// <summary>
        /// Same rule for the mic, but the icon follows LocalStateManagement.IsMicOpen rather than
        /// the attendee record, and the UI update is queued instead of waited for.
        /// </summary>
        private void CheckMicEnable(int count)
        {
            Log.Debug($"检查麦克风：{count}");
            Dispatcher.InvokeAsync(() =>
            {
                if (count <= 0)
                {
                    // SetAllAudioVolumesHide also hides GridAudioDisable, so it is made visible
                    // again right after.
                    SetAllAudioVolumesHide();
                    GridAudioDisable.Visibility = Visibility.Visible;
                }
                else
                {
                    LocalAudioMute(!LocalStateManagement.GetInstance().IsMicOpen);
                }
            });
        }

        /// <summary>
        /// Hides all three mic icon grids so callers can then show exactly one. Hidden keeps their
        /// layout space.
        /// </summary>
        private void SetAllAudioVolumesHide()
        {
            GridAudioOff.Visibility = Visibility.Hidden;
            GridAudioOn.Visibility = Visibility.Hidden;
            GridAudioDisable.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Swaps the participant icon for its lock variant when the meeting is locked, reading
        /// IsLock from GlobalMeetingInfo rather than from the event args.
        /// </summary>
        private void MessageEvents_OnNotifyLockEvent(object sender, MessageEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                string svg = "/Resources/svg/toolbar_participant.svg";
                if (GlobalMeetingInfo.Meeting.IsLock)
                {
                    svg = "/Resources/svg/toolbar_participant_lock.svg";
                }

                SvgToolbarParticipant.Source = new Uri(svg, UriKind.Relative);
            });
        }

        /// <summary>
        /// Posts a top tip and recolors the share-state label and its border; the reason is only
        /// logged.
        /// </summary>
        private void ScreenCaptureResumed(int reason)
        {
            Log.Info($"共享屏幕已恢复，reason：{reason}");
            InternalEvents.TriggerMainWindowTopTipChanged("共享屏幕已恢复", TopTipsType.Warning);
            Application.Current.Dispatcher.Invoke(() =>
            {
                ShareState.Text = ("共享屏幕中");
                ShareState.Foreground = ResumeTextBrush;
                ShareStateBorder.Background = ResumeTextBrush;
            });
        }

        /// <summary>
        /// Reasons 1 and 2 each post their own warning tip and any other reason posts none. Every
        /// reason ends the share through CloseShare on the UI thread.
        /// </summary>
        private void ScreenCaptureStoped(int reason)
        {
            Log.Info($"共享屏幕已结束，reason：{reason}");
            switch (reason)
            {
                case 1:
                    InternalEvents.TriggerMainWindowTopTipChanged("共享的应用窗口已被关闭，屏幕共享结束",
                        TopTipsType.Warning);
                    break;
                case 2:
                    InternalEvents.TriggerMainWindowTopTipChanged("屏幕共享失败，请稍后重试",
                        TopTipsType.Warning);
                    break;
            }

            Dispatcher.InvokeAsync(CloseShare);
        }

        /// <summary>
        /// Counterpart of ScreenCaptureResumed, using the pause text and the pause brush.
        /// </summary>
        private void ScreenCapturePaused(int reason)
        {
            Log.Info($"共享屏幕已暂停，reason：{reason}");
            InternalEvents.TriggerMainWindowTopTipChanged("共享屏幕已暂停", TopTipsType.Warning);
            Application.Current.Dispatcher.Invoke(() =>
            {
                ShareState.Text = ("共享屏幕已暂停");
                ShareState.Foreground = PauseTextBrush;
                ShareStateBorder.Background = PauseTextBrush;
            });
        }

        /// <summary>
        /// Receives the voice-volume callback only while ControlPanel is visible. Removing before
        /// adding keeps a single subscription when the panel becomes visible again, since removing
        /// a handler that is not attached does nothing.
        /// </summary>
        private void ControlPanelOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ControlPanel.Visibility == Visibility.Visible)
            {
                XRTCCallbackEvents.OnLocalUserVoiceVolume -= OnLocalUserVoiceVolume;
                XRTCCallbackEvents.OnLocalUserVoiceVolume += OnLocalUserVoiceVolume;
            }
            else
            {
                XRTCCallbackEvents.OnLocalUserVoiceVolume -= OnLocalUserVoiceVolume;
            }
        }

        /// <summary>
        /// Leaving the bar swaps back to StatusPanel unless one of the listed popups is open;
        /// Popup_Closed performs the same swap when it runs. A visible audio tip is moved back
        /// under StatusPanel.
        /// </summary>
        private void WindowMouseLeave(object sender, MouseEventArgs e)
        {
            Log.Debug("WindowMouseLeave");
            if (AudioPopup.IsOpen || CameraPopup.IsOpen || MoreMenu.IsOpen || ShareRangePop.IsOpen ||
                MeetingInfoPop.IsOpen || WaterMarkPop.IsOpen || InvitePop.IsOpen || CaptionPop.IsOpen || AIServicePop.IsOpen)
            {
                return;
            }

            StatusPanel.Opacity = 1;
            InfoPanel.Opacity = 0;
            if (AudioDeletionTipsPopup.IsOpen)
            {
                AudioDeletionTipsPopup.IsOpen = false;
                AudioDeletionTipsPopup.HorizontalOffset = (StatusPanel.ActualWidth - 240) / 2;
                AudioDeletionTipsPopup.PlacementTarget = StatusPanel;
                AudioDeletionTipsPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Hovering shows InfoPanel. A visible audio tip is closed at once and reopened on a later
        /// dispatcher turn, anchored to InfoPanel with a fixed -86 offset.
        /// </summary>
        private void WindowMouseEnter(object sender, MouseEventArgs e)
        {
            Log.Debug("WindowMouseEnter");
            StatusPanel.Opacity = 0;
            InfoPanel.Opacity = 1;
            if (AudioDeletionTipsPopup.IsOpen)
            {
                AudioDeletionTipsPopup.IsOpen = false;
                Dispatcher.InvokeAsync(() =>
                {
                    AudioDeletionTipsPopup.PlacementTarget = InfoPanel;
                    AudioDeletionTipsPopup.HorizontalOffset = -1 * (86);
                    AudioDeletionTipsPopup.IsOpen = true;
                });
            }
        }

        /// <summary>
        /// Same swap as WindowMouseLeave, without the open-popup check.
        /// </summary>
        private void Popup_Closed(object sender, EventArgs e)
        {
            StatusPanel.Opacity = 1;
            InfoPanel.Opacity = 0;
            if (AudioDeletionTipsPopup.IsOpen)
            {
                AudioDeletionTipsPopup.IsOpen = false;
                AudioDeletionTipsPopup.HorizontalOffset = (StatusPanel.ActualWidth - 240) / 2;
                AudioDeletionTipsPopup.PlacementTarget = StatusPanel;
                AudioDeletionTipsPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Keeps the bar horizontally centered on the primary screen whenever its size changes.
        /// Example: a screen 1920 wide and a window 600 wide give Left = 960 − 300 = 660.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Left = System.Windows.SystemParameters.PrimaryScreenWidth / 2 - e.NewSize.Width / 2;
        }

        /// <summary>
        /// Updates the attendee count text, queued at Render priority.
        /// </summary>
        private void OnAttendeeListChanged(int attendeesCount)
        {
            Log.Debug($"参会人列表发生变更，参会人数量{attendeesCount}");
            Dispatcher.InvokeAsync(() =>
            {
                AttendeeCount.Text = (attendeesCount + "") ?? "";
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Meeting-info and role-change notifications both just refresh the role-dependent
        /// controls.
        /// </summary>
        private void OnNotifyMeetingInfo(object sender, MessageEventArgs e)
        {
            UpdateUI();
        }

        private void OnUserRoleChanged(Attendee attendee)
        {
            UpdateUI();
        }

        /// <summary>
        /// Recomputes role-based visibility on the UI thread. The share-range button is hidden for
        /// attendees, including when the role cannot be found (see IsAttendee). The watermark panel
        /// and the lock box are shown for host or LianXi host, and the watermark and waiting-room
        /// boxes for host only. The panel's popup is closed if the user has become an attendee.
        /// </summary>
        private void UpdateUI()
        {
            Dispatcher.InvokeAsync(() =>
            {
                ShareRangeBorder.Visibility = IsAttendee() ? Visibility.Collapsed : Visibility.Visible;
                WaterMarkPanel.Visibility = GlobalMeetingInfo.IsHost() || GlobalMeetingInfo.IsLianXiHost() ? Visibility.Visible : Visibility.Collapsed;
                WaterMarkCbx.Visibility = GlobalMeetingInfo.IsHost() ? Visibility.Visible : Visibility.Collapsed;
                WaitingRoomCbx.Visibility = GlobalMeetingInfo.IsHost() ? Visibility.Visible : Visibility.Collapsed;
                LockMeetingCbx.Visibility =
                    (GlobalMeetingInfo.IsHost() || GlobalMeetingInfo.IsLianXiHost()) ? Visibility.Visible : Visibility.Collapsed;
                if (GlobalMeetingInfo.IsAttendee() && WaterMarkPop.IsOpen)
                {
                    WaterMarkPop.IsOpen = false;
                }
            });
        }

        /// <summary>
        /// Pushes a new volume to MicVolume only when it has changed. While the mic is closed the
        /// value is dropped without updating _currentVolume, so a later callback at that level is
        /// not skipped as unchanged.
        /// </summary>
        private void OnLocalUserVoiceVolume(int volume)
        {
            if (_currentVolume != volume)
            {
                if (!LocalStateManagement.GetInstance().IsMicOpen)//防止回调时麦克风已关闭
                {
                    Log.Info("收到音量回调时，麦克风已关闭");
                    return;
                }
                MicVolume.Volume = volume;
                _currentVolume = volume;
            }
        }

        /// <summary>
        /// Delegates to UpdateUI; CheckDeviceEnable sets the mic and camera icons themselves.
        /// </summary>
        private void UpdateMicAndCameraState()
        {
            UpdateUI();
        }

        /// <summary>
        /// Takes over the shared top-tip and waiting-room-join controls from MainWindow, clearing
        /// them there first since an element can have only one parent. It starts system audio
        /// loopback when the ShareAudio setting is "0", positions the bar, and restores the error
        /// dots and the waiting-room badge from state held elsewhere.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (MainWindow.Instance().MeetingRoom.MeetingControlBar.showAudioError)
            {
                OnRtcCloseByAudio(true);
            }

            MainWindow.Instance().TipsDialogControl.Content = null;
            MainWindow.Instance().WaitingRoomAttendeeJoinTipsControl.Content = null;
            TipsDialogControl.Content = TopTipsDialog.GetInstance();
            WaitingRoomAttendeeJoinTipsControl.Content = WaitingRoomAttendeeJoinTips.GetInstance();
            // ShareAudio "0" pairs with CloseShare, which stops the loopback and writes "1" back.
            string shareAudio = ConfigFileUtil.GetValueByKey("ShareAudio");
            if ("0".Equals(shareAudio))
            {
                XRTCApi.startSystemAudioLoopback();
            }

            SetWindowLocation();

            Dispatcher.InvokeAsync(() =>
            {
                ErrorPointCamera.Visibility = DeviceErrorList.CameraError ? Visibility.Visible : Visibility.Collapsed;
                ErrorPointMic.Visibility = DeviceErrorList.MicroPhoneError ? Visibility.Visible : Visibility.Collapsed;
            });

            if (MainWindow.Instance().MeetingRoom.MeetingControlBar.GerWaitingRoomCount() > 0)
            {
                UpdateWaitingRoomBubbleCount(MainWindow.Instance().MeetingRoom.MeetingControlBar
                    .GerWaitingRoomCount());
            }
        }

        /// <summary>
        /// Pins the bar to the top edge and centers it; Window_SizeChanged repeats the centering
        /// when the size changes later.
        /// </summary>
        private void SetWindowLocation()
        {
            double screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            this.Top = 0;
            this.Left = (screenWidth - this.Width) / 2;
        }


        /// <summary>
        /// Shows or hides the error dot for a camera or mic permission denial. The dot is also
        /// cleared when the user clicks that device's button.
        /// </summary>
        private void OnDevicePermissionDenied(XRTCDeviceType type, bool isVisible)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (type == XRTCDeviceType.XMediaDeviceTypeCamera)
                {
                    ErrorPointCamera.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                }

                if (type == XRTCDeviceType.XMediaDeviceTypeMic)
                {
                    ErrorPointMic.Visibility = isVisible
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// Called with the mute state from callbacks and from the device checks. It hides every mic
        /// icon, enables the volume meter only when unmuted, then shows the off or on icon.
        /// </summary>
        private void LocalAudioMute(bool isMute)
        {
            Dispatcher.InvokeAsync(() =>
            {
                Log.Debug($"麦克风状态：{isMute}");
                SetAllAudioVolumesHide();
                MicVolume.Enable(!isMute);
                if (isMute)
                {
                    GridAudioOff.Visibility = Visibility.Visible; //静音
                }
                else
                {
                    GridAudioOn.Visibility = Visibility.Visible; //取消静音
                }
            });
        }

        /// <summary>
        /// Swaps the camera on/off icons. Invoke is synchronous, so the icons are set before the
        /// caller continues.
        /// </summary>
        private void LocalCameraMute(bool isMute)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (isMute)
                {
                    CameraOn.Visibility = Visibility.Hidden;
                    CameraOff.Visibility = Visibility.Visible;
                }
                else
                {
                    CameraOn.Visibility = Visibility.Visible;
                    CameraOff.Visibility = Visibility.Hidden;
                }
            });
        }

        /// <summary>
        /// Maps quality 3, 2 and 1 to good, fair and poor status text, 0 or -1 to disconnected, and
        /// anything else to empty. The icons change only for -1, 1, 2 and 3; for 0 or other values
        /// the previous icon stays.
        /// </summary>
        private void OnLocalNetworkQualityChange(int quality)
        {
            NetWorkQualityR = quality == 3 ? "网络状态：良好" :
                quality == 2 ? "网络状态：一般" :
                quality == 1 ? "网络状态：差" :
                quality == 0 ? "网络状态：断开" :
                quality == -1 ? "网络状态：断开" : string.Empty;

            Application.Current.Dispatcher.Invoke(() =>
            {
                if (quality == -1)
                {
                    NetQuality.Source = new Uri("/Resources/svg/network_signal_level_0.svg", UriKind.Relative);
                    NetQualityR.Source = new Uri("/Resources/svg/network_signal_level_0.svg", UriKind.Relative);
                }
                else if (quality == 1)
                {
                    NetQuality.Source = new Uri("/Resources/svg/network_signal_level_1.svg", UriKind.Relative);
                    NetQualityR.Source = new Uri("/Resources/svg/network_signal_level_1.svg", UriKind.Relative);
                }
                else if (quality == 2)
                {
                    NetQuality.Source = new Uri("/Resources/svg/network_signal_level_2.svg", UriKind.Relative);
                    NetQualityR.Source = new Uri("/Resources/svg/network_signal_level_2.svg", UriKind.Relative);
                }
                else if (quality == 3)
                {
                    NetQuality.Source = new Uri("/Resources/svg/network_signal_level_3.svg", UriKind.Relative);
                    NetQualityR.Source = new Uri("/Resources/svg/network_signal_level_3.svg", UriKind.Relative);
                }
            });
        }

        /// <summary>
        /// Clicking the mic clears a pending error dot and refuses with a tip when no mic is
        /// usable. Otherwise it asks the meeting room to switch to the opposite of IsMicOpen;
        /// nothing happens if MeetingRoom is null.
        /// </summary>
        private void Mute_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DeviceErrorList.MicroPhoneError)
            {
                DeviceErrorList.MicroPhoneError = false;
                ErrorPointMic.Visibility = Visibility.Collapsed;
            }

            if (LocalStateManagement.GetInstance().MicStatus == LocalStateManagement.MicStatusEnum.Disable)
            {
                Log.Debug("点击麦克风：无可用设备");
                InternalEvents.TriggerMainWindowTopTipChanged("无可用麦克风",
                    TopTipsType.Warning);
                return;
            }

            MainWindow.Instance().MeetingRoom?.ControlAudio(!LocalStateManagement.GetInstance().IsMicOpen, false);
        }

        /// <summary>
        /// Marked handled so the press does not bubble further. The lists are filled after the
        /// popup opens, and the arrow icon switches to its down state.
        /// </summary>
        private void ShowAudioPopup(object sender, MouseButtonEventArgs e)
        {
            Log.Info("打开了音频选项");
            e.Handled = true;
            // Example: the popup closed at t = 5000 ms; a click at 5150 gives 150 < 200 and is
            // ignored, while a click at 5250 opens it.
            if ((DateTime.Now.Ticks / 10000) - _lastAudioPopCloseTime < 200)
            {
                Log.Info("音频选项弹框刚刚才关闭");
                return;
            }

            AudioPopup.IsOpen = true;
            AudioControl.SetMicList(ListViewMic);
            AudioControl.SetSpeakerList(ListViewSpeaker);
            AudioSetting.Source = new Uri("/Resources/svg/toolbar_menu_down.svg", UriKind.Relative);
        }

        /// <summary>
        /// Records the close time in milliseconds for the reopen check in ShowAudioPopup.
        /// </summary>
        private void AudioPopClosed(object sender, EventArgs e)
        {
            _lastAudioPopCloseTime = DateTime.Now.Ticks / 10000;
        }

        /// <summary>
        /// Same pattern as the mic button, except the camera switch is raised as an internal event.
        /// </summary>
        private void Camera_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DeviceErrorList.CameraError)
            {
                DeviceErrorList.CameraError = false;
                ErrorPointCamera.Visibility = Visibility.Collapsed;
            }

            if (LocalStateManagement.GetInstance().CameraStatus == LocalStateManagement.CameraStatusEnum.Disable)
            {
                Log.Debug("点击摄像头：无可用设备");
                InternalEvents.TriggerMainWindowTopTipChanged("无可用摄像头",
                    TopTipsType.Warning);
                return;
            }

            InternalEvents.TriggerSwitchLocalCamera(!LocalStateManagement.GetInstance().IsCameraOpen);
        }

        private void ShowCameraPopup(object sender, MouseButtonEventArgs e)
        {
            Log.Info($"打开摄像头选项，cameraPop is open：{CameraPopup.IsOpen}");
            e.Handled = true;
            // Same 200 ms reopen guard as the audio popup, here for the camera and quality lists.
            if ((DateTime.Now.Ticks / 10000) - _lastCameraPopCloseTime < 200)
            {
                Log.Info("摄像头选项弹框刚刚才关闭");
                return;
            }

            CameraPopup.IsOpen = true;
            CameraControl.SetCameraList(ListViewCamera);
            CameraControl.SetQualityList(ListViewQuaility);
            CameraSetting.Source = new Uri("/Resources/svg/toolbar_menu_down.svg", UriKind.Relative);
        }

        private void CameraPopClosed(object sender, EventArgs e)
        {
            _lastCameraPopCloseTime = DateTime.Now.Ticks / 10000;
        }

        /// <summary>
        /// Attaches the popup to the AI service view before initializing the view and opening the
        /// popup.
        /// </summary>
        private void AIService_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            AIServiceViewCtr.Attach(AIServicePop);
            AIServiceViewCtr.Init(1);
            AIServicePop.IsOpen = true;
        }

        /// <summary>
        /// Debounced toggle of the members window singleton. Example: for clicks at 1000, 1150 and
        /// 1300 ms, the first is accepted, the second comes 150 ms later and is dropped, and the
        /// third comes 300 ms after the last accepted one and is accepted. Showing closes
        /// MainWindow tab 1 and installs the member widget first; hiding removes the widget.
        /// </summary>
        private void Participant_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            long nowTicks = DateTime.Now.Ticks / 10000;
            if ((nowTicks - _lastClickTime) > 200)
            {
                _lastClickTime = nowTicks;
            }
            else
            {
                Log.Debug($"成员管理点击事件间隔时间：{nowTicks - _lastClickTime}");
                return;
            }

            Log.Debug("响应成员管理点击事件");

            Dispatcher.Invoke(() =>
            {
                if (MembersWindow.GetInstance().IsVisible)
                {
                    MembersWindow.GetInstance().RemoveMemberWidget();
                    MembersWindow.GetInstance().Hide();
                }
                else
                {
                    MainWindow.Instance().CloseTab(1);
                    MembersWindow.GetInstance().InstallMemberWidget();
                    MembersWindow.GetInstance().Show();
                }
            });
        }

        /// <summary>
        /// Opens the share picker modally; this call blocks until that window closes.
        /// </summary>
        private void NewShare_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShareScreenWindow shareScreenWindow = new ShareScreenWindow();
            shareScreenWindow.ShowDialog();
        }

        private void More_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!MoreMenu.IsOpen)
            {
                MoreMenu.IsOpen = true;
            }
        }

        private void ClickStopShare(object sender, MouseButtonEventArgs e)
        {
            CloseShare();
        }

        /// <summary>
        /// Ends the local share. It stops capture, reports status 1 to ShareScreenEvent and clears
        /// the sharing flag set in the constructor. If ShareAudio was "0", it also stops system
        /// audio loopback and resets the setting to "1". It then closes the bar, which raises
        /// Window_Closing and stops the timer.
        /// </summary>
        private void CloseShare()
        {
            Log.Info("主动结束共享");
            XRTCApi.stopScreenCapture();
            ShareScreenEvent.UpdateShareStatus(1);
            GlobalMeetingInfo.Meeting.SetAttendeeSharing(GlobalMeetingInfo.LocalAccountId, false);
            string shareAudio = ConfigFileUtil.GetValueByKey("ShareAudio");
            if ("0".Equals(shareAudio))
            {
                XRTCApi.stopSystemAudioLoopback();
                ConfigFileUtil.WriteConfigFile(new Dictionary<string, string> { { "ShareAudio", "1" } });
            }

            this.Close();
        }

        /// <summary>
        /// Applies a mic choice. An item with an empty DeviceId stands for following the system
        /// default: the current default is looked up and applied, and MicConsistentWithSystem
        /// becomes true. An item already marked current (CurrentDevice 1) with a real id changes
        /// nothing, but the empty-id item is reapplied even when marked current.
        /// </summary>
        private void MicPopItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AudioPopup.IsOpen = false;

            HardwareInfo selectedItem = ListViewMic.SelectedItem as HardwareInfo;
            if (selectedItem == null)
            {
                return;
            }

            if (selectedItem.CurrentDevice == 1 && selectedItem.DeviceId != "")
            {
                // 没变化
                Log.Debug("不切换，还是上次选中的mic");
                return;
            }

            if (selectedItem.DeviceId == "")
            {
                string micDefault = XRTCApi.GetDefaultAudioDevice(XRTCDeviceType.XMediaDeviceTypeMic);
                Log.Info($"切换mic，deviceId：{micDefault}");
                // If no default mic is reported, no device is switched, but the empty id is still
                // saved and the follow-system flag is still set.
                if (!string.IsNullOrEmpty(micDefault))
                {
                    XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeMic, micDefault, true);
                }
            }
            else if (ListViewMic.SelectedItem is HardwareInfo)
            {
                Log.Info($"切换mic，名称：{selectedItem.Name}，deviceId：{selectedItem.DeviceId}");
                XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeMic, selectedItem.DeviceId, true);
            }

            // Persists the choice under the device registry key; an empty value means follow the
            // system default.
            RegistryHelper.WriteValue(@"device\", "default_mic", selectedItem.DeviceId);
            XRTCApi.MicConsistentWithSystem = string.IsNullOrEmpty(selectedItem.DeviceId);
            //切换设备后重新开始计时，1分钟没有音量变化，则显示弹框，同时停止计时
            MainWindow.Instance().MeetingRoom.MeetingControlBar.ReSetAudioTimer();
        }

        /// <summary>
        /// Speaker counterpart of MicPopItem_PreviewMouseLeftButtonUp, with the same empty-id rule,
        /// but it does not reset the audio timer.
        /// </summary>
        private void SpeakerPopItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AudioPopup.IsOpen = false;

            HardwareInfo selectedItem = ListViewSpeaker.SelectedItem as HardwareInfo;
            if (selectedItem == null)
            {
                return;
            }

            if (selectedItem.CurrentDevice == 1 && selectedItem.DeviceId != "")
            {
                // 没变化
                Log.Debug("不切换，还是上次选中的speaker");
                return;
            }

            if (selectedItem.DeviceId == "")
            {
                string defaultSpeaker = XRTCApi.GetDefaultAudioDevice(XRTCDeviceType.XMediaDeviceTypeSpeaker);
                Log.Info($"切换speaker，deviceId：{defaultSpeaker}");
                if (!string.IsNullOrEmpty(defaultSpeaker))
                {
                    XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeSpeaker, defaultSpeaker, true);
                }
            }
            else if (ListViewSpeaker.SelectedItem is HardwareInfo)
            {
                Log.Info($"切换speaker，名称：{selectedItem.Name}，deviceId：{selectedItem.DeviceId}");
                XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeSpeaker, selectedItem.DeviceId, true);
            }

            RegistryHelper.WriteValue(@"device\", "default_speaker", selectedItem.DeviceId);
            XRTCApi.SpeakerConsistentWithSystem = string.IsNullOrEmpty(selectedItem.DeviceId);
        }

        private void TestAudio(object sender, MouseButtonEventArgs e)
        {
            //开始测试音频
            ShowSettingWindow(2);
        }

        /// <summary>
        /// Camera choice: an item already marked current changes nothing; any other item becomes
        /// the current camera.
        /// </summary>
        private void CameraPopItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CameraPopup.IsOpen = false;
            var selectedItem = ListViewCamera.SelectedItem as HardwareInfo;
            if (selectedItem == null)
            {
                return;
            }

            if (selectedItem.CurrentDevice == 1)
            {
                // 没变化
                Log.Debug("不切换，还是上次选中的camera");
                return;
            }

            if (ListViewCamera.SelectedItem is HardwareInfo)
            {
                Log.Info($"切换camera，名称：{selectedItem.Name}，deviceId：{selectedItem.DeviceId}");
                XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeCamera, selectedItem.DeviceId, true);
            }
        }

        /// <summary>
        /// Matches the chosen item's display name against the three quality labels and sets the
        /// encoder to 1080P, 720P or 480P; any other name changes nothing.
        /// </summary>
        private void QualityPopItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CameraPopup.IsOpen = false;
            var selectedItem = ListViewQuaility.SelectedItem as HardwareInfo;
            if (selectedItem == null)
            {
                return;
            }

            if (selectedItem.CurrentDevice == 1)
            {
                // 没变化
                Log.Debug("不切换，还是上次选中的quality");
                return;
            }

            if (selectedItem != null)
            {
                if ("超清（1080P）".Equals(selectedItem.Name))
                {
                    XRTCApi.setVideoEncQuality(IEM_VideoEncQuality.VideoResolution_1080P);
                }
                else if ("高清（720P）".Equals(selectedItem.Name))
                {
                    XRTCApi.setVideoEncQuality(IEM_VideoEncQuality.VideoResolution_720P);
                }
                else if ("标清（480P）".Equals(selectedItem.Name))
                {
                    XRTCApi.setVideoEncQuality(IEM_VideoEncQuality.VideoResolution_480P);
                }
            }
        }


        private void TestCamera(object sender, MouseButtonEventArgs e)
        {
            //开始测试视频
            ShowSettingWindow(1);
        }

        /// <summary>
        /// Opens the settings dialog at the given page unless one opened here is still showing.
        /// ShowDialog blocks until the dialog closes, and its Closed handler then clears the flag.
        /// TestAudio passes page 2 and TestCamera page 1.
        /// </summary>
        private void ShowSettingWindow(int page)
        {
            if (!isSettingWindowOpen)
            {
                isSettingWindowOpen = true;
                SettingWindow settingWindow = new SettingWindow();
                settingWindow.SetPage(page);
                settingWindow.Closed += (s, args) =>
                {
                    isSettingWindowOpen = false;
                };
                settingWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Closes the more menu, then opens settings at page 0; the dialog's Closed handler also
        /// clears isSettingWindowOpen.
        /// </summary>
        private void ClickSetting(object sender, MouseButtonEventArgs e)
        {
            MoreMenu.IsOpen = false;
            SettingWindow settingWindow = new SettingWindow();
            settingWindow.SetPage(0);
            settingWindow.Closed += (s, args) =>
            {
                isSettingWindowOpen = false;
            };
            settingWindow.ShowDialog();
        }

        /// <summary>
        /// Toggles the chat window singleton like the members button: hiding removes its widget,
        /// and showing closes MainWindow tab 2 and installs the widget first.
        /// </summary>
        private void ClickChat(object sender, MouseButtonEventArgs e)
        {
            MoreMenu.IsOpen = false;
            if (ChatWindow.GetInstance().IsVisible)
            {
                ChatWindow.GetInstance().RemoveChatWidget();
                ChatWindow.GetInstance().Hide();
            }
            else
            {
                MainWindow.Instance().CloseTab(2);
                ChatWindow.GetInstance().InstallChatWidget();
                ChatWindow.GetInstance().Show();
            }
        }

        /// <summary>
        /// The H.323 option is offered only to a host, and only when useH323Window is 1. When it
        /// stays collapsed, the invite click goes straight to the copy flow instead of opening
        /// InvitePop.
        /// </summary>
        private void ClickInvite(object sender, MouseButtonEventArgs e)
        {
            if (IsHost())
            {
                InviteHBorder.Visibility =
                    GlobalMeetingInfo.RpcParam.useH323Window == 1 ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                InviteHBorder.Visibility = Visibility.Collapsed;
            }
            if (InviteHBorder.Visibility == Visibility.Collapsed)
            {
                CopyOpt();
                return;
            }

            InvitePop.IsOpen = true;
        }

        private void Copybtn(object sender, MouseButtonEventArgs e)
        {
            MoreMenu.IsOpen = false;
            CopyOpt();
        }

        /// <summary>
        /// H.323 invite: attendees are refused. In a locked meeting, host and LianXi host must
        /// confirm in a LockHostTips dialog whose OptAct is ShowInviteH323, and anyone else is
        /// refused. Unlocked meetings open the invite window directly.
        /// </summary>
        private void InviteHBtn(object sender, MouseButtonEventArgs e)
        {
            MoreMenu.IsOpen = false;
            if (GlobalMeetingInfo.IsAttendee())
            {
                InternalEvents.TriggerMainWindowTopTipChanged("操作失败，无权限", TopTipsType.Warning);
                return;
            }

            if (GlobalMeetingInfo.Meeting.IsLock)
            {
                string tipsType = "邀请H.323设备入会";
                if (IsHost() || IsLianXiHost())
                {
                    _tips = new LockHostTips()
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        ShowInTaskbar = false,
                        Topmost = true,
                        TipsType = tipsType,
                        OptType = "邀请",
                        OptAct = ShowInviteH323,
                    };
                    _tips.ShowDialog();
                }
                else
                {
                    InternalEvents.TriggerMainWindowTopTipChanged("操作失败，无权限", TopTipsType.Warning);
                }

                return;
            }

            ShowInviteH323();
        }

        /// <summary>
        /// 显示H.323邀请界面
        /// </summary>
        private void ShowInviteH323()
        {
            // Closes the lock confirmation, if one was created, before showing the modal H.323
            // window owned by MainWindow.
            _tips?.Close();
           InviteHwin  inviteHwin = new  InviteHwin()
            {
                Owner = MainWindow.Instance(),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                Topmost = true,
            };
            inviteHwin.ShowDialog();
        }

        /// <summary>
        /// Copy invite flow. In a locked meeting, host and LianXi host get a confirmation that runs
        /// MainWindow.CopyOpt, and others get an information-only tip. Unlocked meetings open
        /// InviteWindow with the same copy action.
        /// </summary>
        private void CopyOpt()
        {
            if (GlobalMeetingInfo.Meeting.IsLock)
            {
                string tipsType = "邀请参会人";
                if (IsHost() || IsLianXiHost())
                {
                    LockHostTips tips = new LockHostTips()
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        ShowInTaskbar = false,
                        Topmost = true,
                        TipsType = tipsType,
                        OptType = "复制",
                        OptAct = MainWindow.Instance().CopyOpt,
                    };
                    tips.ShowDialog();
                }
                else
                {
                    LockAttendeeTips tips = new LockAttendeeTips()
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        ShowInTaskbar = false,
                        Topmost = true,
                        TipsType = tipsType,
                    };
                    tips.ShowDialog();
                }

                return;
            }

            InviteWindow inviteWindow = new InviteWindow()
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                Topmost = true,
                CopyAct = MainWindow.Instance().CopyOpt,
            };
            inviteWindow.ShowDialog();
        }

        /// <summary>
        /// Hover look for the end-meeting button; leaving also restores a 1-unit border in the
        /// leave brush.
        /// </summary>
        private void MosueEnterEndMeeting(object sender, MouseEventArgs e)
        {
            EndMeetingBorder.Background = MouseOverBrush;
            EndMeetingText.Foreground = MouseOverTextBrush;
        }

        private void MosueLeaveEndMeeting(object sender, MouseEventArgs e)
        {
            EndMeetingBorder.Background = MouseLeaveBackground;
            EndMeetingBorder.BorderBrush = MouseLeaveBrush;
            EndMeetingBorder.BorderThickness = new Thickness(1.0);
            EndMeetingText.Foreground = MouseLeaveTextBrush;
        }

        /// <summary>
        /// 会议计时
        /// </summary>
        private void StartMeetingTiming()
        {
            // Continues from MainWindow's elapsed time. The elapsed milliseconds are read as an
            // offset from the Unix epoch, so the resulting date's clock fields hold the elapsed
            // time. For example, 3,725,000 ms gives 01:02:05, while 125,000 ms has Hour 0 and
            // shows 02:05.
            _meetingTime = MainWindow.Instance().GetMeetingTime();
            _meetingTimer = new Timer();
            // Elapsed fires on a thread-pool thread, so the label is written through the
            // application Dispatcher; Invoke waits for the UI thread on each tick.
            _meetingTimer.Elapsed += delegate (object sender, ElapsedEventArgs e)
            {
                _meetingTime += 1000;
                DateTime date = DateTimeOffset.FromUnixTimeMilliseconds(_meetingTime).DateTime;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ClockText.Text = date.Hour > 0 ? date.ToString("HH:mm:ss") : date.ToString("mm:ss");
                });
            };
            //设置间隔时间为1000毫秒（1秒）
            _meetingTimer.Interval = 1000;
            //开始计时
            _meetingTimer.Start();
        }

        /// <summary>
        /// Stops the clock so no further ticks write to the closing window's label.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_meetingTimer != null)
            {
                _meetingTimer.Stop();
            }
        }

        /// <summary>
        /// Treats a missing meeting or an unknown local account as an attendee, so role-restricted
        /// controls stay hidden in those cases.
        /// </summary>
        private bool IsAttendee()
        {
            if (GlobalMeetingInfo.Meeting == null)
            {
                return true;
            }

            Attendee attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
            if (attendee == null)
            {
                return true;
            }

            return RoleEnumHelper.IsAttendee(attendee.role);
        }

        /// <summary>
        /// 显示屏幕共享范围选择菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowShareRangePop(object sender, MouseButtonEventArgs e)
        {
            // The check marks are set from the meeting's current ShareRange each time the menu
            // opens: 1 for all, 2 for host only, matching the handlers below. A choice made in the
            // menu does not change them directly.
            e.Handled = true;
            int currentRange = GlobalMeetingInfo.Meeting.ShareRange;
            ImageShareAll.Visibility = currentRange == 1 ? Visibility.Visible : Visibility.Hidden;
            ImageShareOnlyHost.Visibility = currentRange == 2 ? Visibility.Visible : Visibility.Hidden;
            if (!ShareRangePop.IsOpen)
            {
                ShareRangePop.IsOpen = true;
            }
        }

        /// <summary>
        /// 设置仅主持人共享屏幕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShareRangeHost(object sender, MouseButtonEventArgs e)
        {
            SendShareRaneCommand(2);
        }

        /// <summary>
        /// 设置所有人共享屏幕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShareRangeAll(object sender, MouseButtonEventArgs e)
        {
            SendShareRaneCommand(1);
        }

        /// <summary>
        /// Closes the menu and sends SET_SHARE_RANGE with the chosen value. The marks reflect
        /// GlobalMeetingInfo.Meeting.ShareRange the next time the menu opens.
        /// </summary>
        private void SendShareRaneCommand(int range)
        {
            ShareRangePop.IsOpen = false;
            CommandController.SendCommand(
                new CommandArgs
                {
                    command = "SET_SHARE_RANGE",
                    data = new { shareRange = range },
                }, true);
        }

        /// <summary>
        /// Marks the press handled so ancestors do not react to it; the release opens the info
        /// popup.
        /// </summary>
        private void MeetingInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void MeetingInfo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (!MeetingInfoPop.IsOpen)
            {
                // The popup content is refreshed only when the popup opens, not while it stays
                // open.
                InvitePopupView.UpdateMeetingInfoPopup(MeetingInfoPop);
                MeetingInfoPop.IsOpen = true;
            }
        }

        private void OnUpdateWaitingRoomBubbleCount(object sender, int count)
        {
            UpdateWaitingRoomBubbleCount(count);
        }

        /// <summary>
        /// Badge text caps at 99: a count of 42 shows "42" and 150 shows "99+". A count of 0 hides
        /// the badge.
        /// </summary>
        private void UpdateWaitingRoomBubbleCount(int count)
        {
            Dispatcher.InvokeAsync(() =>
            {
                WaitingRoomCount.Text = count <= 99 ? count + "" : "99+";
                BorderWaitingRoomCount.Visibility = count == 0 ? Visibility.Collapsed : Visibility.Visible;
            });
        }

        private void ShowWaterMarkPop(object sender, MouseButtonEventArgs e)
        {
          
        }

        /// <summary>
        /// Sends a watermark-switch query, then fills the three check boxes from the values
        /// GlobalMeetingInfo.Meeting already holds at this moment, and opens the panel popup.
        /// </summary>
        private void WaterMarkPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CommandController.SendCommand(new CommandArgs { command = "QUERY_SCREEN_WATERMARK_SWITCH" }, false);
            WaterMarkCbx.IsChecked = GlobalMeetingInfo.Meeting.ScreenWatermark;
            WaitingRoomCbx.IsChecked = GlobalMeetingInfo.Meeting.WaitingRoom;
            LockMeetingCbx.IsChecked = GlobalMeetingInfo.Meeting.IsLock;
            WaterMarkPop.IsOpen = true;
        }

        /// <summary>
        /// Checking the box while ScreenWatermarkSwitch is set sends every attendee's account id,
        /// as a string, to QUERY_SCREEN_WATERMARK_EFFECTIVE_USER. Checking it without the switch
        /// sends start, and unchecking sends stop. The box keeps the user's choice until the panel
        /// is reopened.
        /// </summary>
        private void WaterMarkCbx_Click(object sender, RoutedEventArgs e)
        {
            if (WaterMarkCbx.IsChecked == true)
            {
                if (GlobalMeetingInfo.Meeting.ScreenWatermarkSwitch)
                {
                    List<Attendee> attendees = GlobalMeetingInfo.Meeting.Attendees;
                    List<Object> accountIdList = new List<Object>();
                    foreach (Attendee attendee in attendees)
                    {
                        accountIdList.Add(new { accountId = attendee.accountId.ToString() });
                    }

                    CommandController.SendCommand(new CommandArgs
                    {
                        command = "QUERY_SCREEN_WATERMARK_EFFECTIVE_USER",
                        data = accountIdList,
                    }, true);
                }
                else
                {
                    CommandController.SendCommand(new CommandArgs
                    {
                        command = "SWITCH_SCREEN_WATERMARK_STATUS",
                        data = new { status = "start" },
                    }, true);
                }
            }
            else
            {
                CommandController.SendCommand(new CommandArgs
                {
                    command = "SWITCH_SCREEN_WATERMARK_STATUS",
                    data = new { status = "stop" },
                }, true);
            }
        }

        /// <summary>
        /// Turning the waiting room off while people are waiting shows the CLOSE_NOT_REMOVE dialog
        /// instead of sending a command; with nobody waiting, it closes with isAllAddmit 0. The
        /// dialog is queued with InvokeAsync, so the popup closes below before the dialog appears.
        /// </summary>
        private void WaitingRoomCbx_Click(object sender, RoutedEventArgs e)
        {
            if (WaitingRoomCbx.IsChecked == true)
            {
                CommandController.SendCommand(new CommandArgs
                {
                    command = "START_WAITING_ROOM",
                }, true);
            }
            else
            {
                if (MembersWidget.GetInstance().WaitInfos.Count > 0)
                {
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        CloseWaitingRoomDialog dialog = new CloseWaitingRoomDialog()
                        {
                            Owner = MainWindow.Instance()
                        };
                        dialog.Init(CloseWaitingRoomDialogType.CLOSE_NOT_REMOVE);
                        dialog.WindowStartupLocation = MainWindow.Instance().IsVisible
                            ? WindowStartupLocation.CenterOwner
                            : WindowStartupLocation.CenterScreen;
                        dialog.ShowDialog();
                    });
                }
                else
                {
                    CommandController.SendCommand(new CommandArgs
                    {
                        command = "CLOSE_WAITING_ROOM",
                        data = new { isAllAddmit = 0 },
                    }, true);
                }
            }

            WaterMarkPop.IsOpen = false;
        }

        /// <summary>
        /// 字幕开关点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Caption_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Log.Debug("点击了字幕开关");
            //字幕连续开启或者关闭时间间隔要小于200ms，则不做响应，用以解决开启和关闭速度太快连接关闭字幕的问题
            if ((DateTime.Now - _lastClickCaptionTime).TotalMilliseconds < CaptionClickInterval)
            {
                e.Handled = true;
                Log.Debug("打开字幕操作太快");
                return;
            }

            // Only accepted clicks move the timestamp. Turning captions off is done locally: the
            // flag is cleared and ControlCaption(false) is raised, which also reaches
            // OnCaptionStateChanged here to reset the button text. Turning captions on goes
            // through CommandController and does not change the flag here.
            _lastClickCaptionTime = DateTime.Now;
            if (GlobalMeetingInfo.IsOpenCaption)
            {
                GlobalMeetingInfo.IsOpenCaption = false;
                InternalEvents.TriggerControlCaption(false);
                InternalEvents.TriggerMainWindowTopTipChanged("您已关闭字幕", TopTipsType.Warning);
            }
            else
            {
                CommandController.ControlCaption(true, true);
            }
        }

        /// <summary>
        /// 显示字幕设置弹框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowCaptionSettingPopup(object sender, MouseButtonEventArgs e)
        {
            Log.Info($"打开字幕选项，CaptionPop is open：{CaptionPop.IsOpen}");
            e.Handled = true;
            //如果连续操作CaptionSetting小于200ms则误操作了
            if ((DateTime.Now.Ticks / 10000) - _lastCaptionPopCloseTime < CaptionClickInterval)
            {
                Log.Info("字幕选项弹框刚刚才关闭");
                return;
            }

            CaptionPop.IsOpen = true;
        }

        /// <summary>
        /// 字幕设置弹框已关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CaptionSettingPopupClosed(object sender, EventArgs e)
        {
            // Uses the same millisecond clock as the audio and camera popups, and is compared
            // against CaptionClickInterval.
            _lastCaptionPopCloseTime = DateTime.Now.Ticks / 10000;
        }

        /// <summary>
        /// Locking opens LockMeetingDialog modally, centered on MainWindow when it is visible and
        /// on the screen otherwise; unlocking sends LOCK off directly. The popup closes only after
        /// a shown dialog returns.
        /// </summary>
        private void LockMeeting_Click(object sender, RoutedEventArgs e)
        {
            if (LockMeetingCbx.IsChecked == true)
            {
                LockMeetingDialog dialog = new LockMeetingDialog
                {
                    Owner = MainWindow.Instance(),
                };
                if (MainWindow.Instance().IsVisible)
                {
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                dialog.ShowDialog();
            }
            else
            {
                CommandController.SendCommand(new CommandArgs()
                {
                    command = "LOCK",
                    data = new { status = "off" },
                }, true);
            }

            WaterMarkPop.IsOpen = false;
        }
    }
}
