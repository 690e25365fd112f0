/*
 * Implements the meeting window's horizontal toolbar: microphone, camera, screen share, invite,
 * members, chat, captions, AI service, settings, feedback, security options and the end-meeting
 * button. The constructor subscribes to static events from the RTC wrapper (XRTCCallbackEvents),
 * the signalling layer (MessageEvents) and the app (InternalEvents). Those handlers move onto the
 * UI thread through the Dispatcher and update icons, badges and popups. Most clicks either send a
 * named command through CommandController or open a modal window. Two System.Timers.Timer
 * instances run alongside: one hides the bar about three seconds after HideDelay(true), the other
 * compares wall-clock time with the count of sent audio frames to detect a stalled microphone. The
 * caption window runs on its own STA thread with its own dispatcher and is reached through the
 * CaptionWindow property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using log4net;
using lansaTor.ChatModule;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.InviteModule;
using lansaTor.Members;
using lansaTor.Models;
using lansaTor.PinTab;
using lansaTor.ScreenShare;
using lansaTor.SettingModule;
using lansaTor.SubtitleModule;
using lansaTor.TipsModule;
using lansaTor.XrtcWrapper;
using Newtonsoft.Json;

namespace lansaTor.Controlbar
{
    /// 主页面横向控制菜单栏
    public partial class ControlBar : UserControl, INotifyPropertyChanged
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ControlBar));
        private int _memberCount;

        /// <summary>
        /// Resting color of the end-meeting label; MouseLeaveEndMeeting puts it back. The brushes
        /// are static, so every ControlBar instance shares them.
        /// </summary>
        private static Color _textColor1 = (Color)ColorConverter.ConvertFromString("#FFFF453A")!;
        private static SolidColorBrush _textBrush1 = new SolidColorBrush(_textColor1);

        /// <summary>
        /// Hover color of the end-meeting label, applied by MouseEnterEndMeeting.
        /// </summary>
        private static Color _textColor2 = (Color)ColorConverter.ConvertFromString("#FFFFFF")!;
        private static SolidColorBrush _textBrush2 = new SolidColorBrush(_textColor2);

        /// <summary>
        /// Whether the local user was host at the previous role change. OnUserRoleChanged uses it
        /// to spot a host-to-non-host transition.
        /// </summary>
        private bool _isLastHost;

        [DllImport("user32.dll", EntryPoint = "GetWindowHandle")]
        private static extern nint GetWindowHandle(nint hWnd);

        /// <summary>
        /// Raised by OnPropertyChanged. Because the constructor sets DataContext to this control,
        /// XAML bindings on its own properties listen to this event.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name. It does nothing when no one is
        /// subscribed.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Bindable member count; the setter always raises PropertyChanged, even when the value is
        /// unchanged.
        /// </summary>
        public int MemberCount
        {
            get => (_memberCount);
            set
            {
                _memberCount = value;
                this.OnPropertyChanged("MemberCount");
            }
        }

        /// <summary>
        /// Starts at -1, so the first volume report is applied unless that report is also -1.
        /// </summary>
        private int _currentVolume = -1;//当前麦克风的音量

        /// <summary>
        /// Number of audio frames forwarded since the current measuring window began. The audio
        /// timer treats each frame as 40 ms of audio; StopTiming sets it back to 0.
        /// </summary>
        private long _count;

        /// <summary>
        /// Gate read by LocalAudioFrameCallback; frames are counted and forwarded only while it is
        /// true. It is volatile because the RTC callback thread reads it while other code may write
        /// it.
        /// </summary>
        public volatile bool send = true;
        /// <summary>
        /// Millisecond timestamp at which the current audio measuring window began. It stays 0
        /// until the first audio frame has been sent, and the checks skip it while it is 0.
        /// </summary>
        private long _lastUnmuteTime;//最后一次取消静音时间
        /// <summary>
        /// Fires every 1000 ms on a thread-pool thread. Its handler, set up in InitAudioTimer,
        /// counts _audioCountdown down.
        /// </summary>
        private System.Timers.Timer _audioTimer;
        /// <summary>
        /// Seconds left in the current audio measuring window. It is set to 6 at every start and
        /// stop, so one check runs about every six ticks.
        /// </summary>
        private int _audioCountdown = 6;
        /// <summary>
        /// Whether an audio error has been raised through
        /// InternalEvents.TriggerRtcCloseByAudio(true). It keeps the raise and the clear to one
        /// call each per transition.
        /// </summary>
        public bool showAudioError;

        /// <summary>
        /// Debounce window for camera toggles, compared against _lastClickTime.
        /// </summary>
        private const int MinClickInterval = 500;//毫秒

        /// <summary>
        /// Debounce window for caption open requests, compared against _lastClickCaptionTime.
        /// </summary>
        private const int CaptionClickInterval = 500; //打开关闭字幕操作间隔

        private DateTime _lastClickTime = DateTime.MinValue;

        private DateTime _lastClickCaptionTime = DateTime.MinValue;
        /// <summary>
        /// Set while the modal settings window is open, so ShowSettingWindow does not stack a
        /// second one.
        /// </summary>
        private bool isSettingWindowOpen = false;

        private long _lastAudioPopCloseTime;//上一次弹框关闭时间戳，用于解决频繁弹开关闭问题
        private long _lastCameraPopCloseTime;//上一次弹框关闭时间戳，用于解决频繁弹开关闭问题

        /// <summary>
        /// Number shown on the waiting-room badge. It only covers people who joined while the
        /// waiting list was not on screen.
        /// </summary>
        private int _waitingRoomCount;

        #region 自动隐藏

        /// <summary>
        /// Auto-hide timer with 1000 ms ticks; HideDelay starts and stops it.
        /// </summary>
        private System.Timers.Timer? timer;

        /// <summary>
        /// Ticks left before the bar hides. HideDelay(true) resets it to 3.
        /// </summary>
        private int countdown = 3;

        #endregion

        private DependencyObject _lastParent = null;
        /// <summary>
        /// Connects the control to every event source it reacts to and creates both timers.
        /// Handlers on RTC or signalling events can arrive on background threads, which is why most
        /// of them marshal through the Dispatcher.
        /// </summary>
        public ControlBar()
        {
            InitializeComponent();

            // OnParentChanged is raised from OnVisualParentChanged below; here it only feeds a log
            // line.
            this.OnParentChanged += this.ControlBarParentChanged;
            this.Loaded += this.ControlBarLoaded;
            // Unloaded uses the same handler as Loaded. ControlBarLoaded tells the two apart by
            // the routed event.
            this.Unloaded += this.ControlBarLoaded;
            this.DataContext = this;

            // These are static events, so each subscription keeps this instance reachable for as
            // long as the event source lives.
            XrtcWrapper.XRTCCallbackEvents.OnLocalAudioMuted += LocalAudioMute; //监听麦克风变更
            XrtcWrapper.XRTCCallbackEvents.OnSendFirstLocalAudioFrame += SendFirstLocalAudioFrame; //监听音频durtion
            XrtcWrapper.XRTCCallbackEvents.OnLocalVideoMuted += LocalCameraMute; //监听摄像头变更
            XrtcWrapper.XRTCCallbackEvents.OnLocalAudioFrameCallback += LocalAudioFrameCallback; //监听音频3000ms回调
            XrtcWrapper.XRTCCallbackEvents.OnDeviceUpdate += UpdateDeviceCount; //监听设备数量更新
            XrtcWrapper.XRTCCallbackEvents.OnDeviceChange += OnDeviceChange; //监听设备变更

            XRTCCallbackEvents.OnLocalUserVoiceVolume += OnLocalUserVoiceVolume; //监听本地音量变化

            XRTCCallbackEvents.OnConnectionRecovery += XRTCCallbackEventsOnOnConnectionRecovery; //监听断网恢复CM后重连服务器成功状态

            XRTCCallbackEvents.OnScreenCaptureStarted += XRTCCallbackEvents_OnScreenCaptureStarted;
            XRTCCallbackEvents.OnScreenCaptureStoped += XRTCCallbackEvents_OnScreenCaptureStoped;

            XRTCCallbackEvents.OnOpenSettingDialog += OnOpenSettingDialog; //监听打开麦克风的设置窗口
            XRTCCallbackEvents.OnDevicePermissionDenied += OnDevicePermissionDenied;

            MessageEvents.OnNotifyMeetingInfoEvent += OnNotifyMeetingInfo; //加锁解锁|通知参会人会议相关信息
            MessageEvents.OnNotifyLockEvent += MessageEvents_OnNotifyLockEvent;

            MessageEvents.OnNtyAttendeeJoinWaitingRoomEvent += OnNtyAttendeeJoinWaitingRoom;
            MessageEvents.OnNtyAttendeeLeaveWaitingRoomEvent += OnNtyAttendeeLeaveWaitingRoom;//成员加入等待室|成员离开等待室


            MessageEvents.OnNtyAllWaitingListCountEvent += this.NtyAllWaitingListCountEvent;

            MessageEvents.OnRspCloseWaitingRoom += this.MessageEvents_OnRspCloseWaitingRoom;
            InternalEvents.AttendeeListChanged += OnAttendeeListChanged;
            InternalEvents.UserRoleChanged += OnUserRoleChanged;
            InternalEvents.ControlCaption += OnCaptionStateChanged;
            InternalEvents.CloseCaptionSetting += OnCloseCaptionSetting;
            // The AI popup's view takes the first connection (transcription auto-start) for the
            // whole meeting, not only while its popup is open. A connection made before this bar
            // was built is run here, off the UI thread.
            lock (InternalEvents.FirstConnectionLock)
            {
                // Subscribing and reading IsFirstConnectionEstablished happen under the same lock
                // as InternalEvents.FirstConnectionLock. This way the pair is never interleaved
                // with other code holding that lock, and a connection seen by the flag is handled
                // once here on a pool thread.
                InternalEvents.OnIsFirstEstablishingConnectionEvent += AIServiceViewCtr.InternalEvents_OnIsFirstEstablishingConnectionEvent;
                if (InternalEvents.IsFirstConnectionEstablished)
                    Task.Run(AIServiceViewCtr.InternalEvents_OnIsFirstEstablishingConnectionEvent);
            }
            // A change to the system clock would corrupt the wall-clock span the audio check
            // measures, so the measuring window is restarted.
            SystemEvents.TimeChanged += SystemTimeChanged;
            // Obtains the MembersWidget singleton up front; the waiting-room handlers below query
            // it.
            MembersWidget.GetInstance();
            InitTimer();
            InitAudioTimer();

            // Closing times of the three popups are recorded so a click that lands right after a
            // close does not reopen them (see ShowAudioPopup).
            Camera_Popup.Closed += CameraPopClosed;
            Audio_Popup.Closed += AudioPopClosed;
            CaptionPop.Closed += CaptionSettingPopupClosed;
        }


        /// <summary>
        /// Handles the server's total waiting-list count. Only a count of 0 is acted on, by
        /// clearing the badge; any other count leaves the badge as it is.
        /// </summary>
        private void NtyAllWaitingListCountEvent(object? sender, int count)
        {
            Dispatcher.Invoke(() =>
            {
                if (count == 0)
                {
                    this.UpdateClearWaitingRoomCount(0);
                }
            });
        }


        /// <summary>
        /// Restarts audio measurement after the OS clock changes; see ReSetAudioTimer.
        /// </summary>
        private void SystemTimeChanged(object? sender, EventArgs e)
        {
            Log.Debug("切换了系统时间");
            ReSetAudioTimer();
        }

        /// <summary>
        /// Closes the caption settings popup on the UI thread when asked to by
        /// InternalEvents.CloseCaptionSetting.
        /// </summary>
        private void OnCloseCaptionSetting()
        {
            Dispatcher.InvokeAsync(() =>
            {
                CaptionPop.IsOpen = false;
            });
        }

        /// <summary>
        /// True between starting the caption thread and the moment that thread has built and shown
        /// the window. It stops a second open request from starting another thread.
        /// </summary>
        private bool isCreatingCaptionWindow = false;

        /// <summary>
        /// Applies a caption on or off state. The button text is updated first; ThreadStartingPoint
        /// later reads that text to learn whether captions were turned off while the window was
        /// being built.
        /// </summary>
        private void OnCaptionStateChanged(bool open)
        {
            Dispatcher.InvokeAsync(() =>
            {
                TxtCaption.Text = open ? "关闭字幕" : "字幕";
                // While the window is still being built, the request is dropped except for the
                // text change above.
                if (isCreatingCaptionWindow)
                {
                    Log.Debug("字幕窗口正在创建...");
                    return;
                }
                // Opening with no window yet starts the STA thread. An existing window is
                // re-registered, moved back to its default location and shown.
                if (open)
                {
                    //判断CaptionWindow是否已经存在了
                    if (CaptionWindow is null)
                    {
                        isCreatingCaptionWindow = true;
                        // WPF windows need an STA thread with a running dispatcher. IsBackground
                        // lets the process exit without waiting for this thread.
                        _newWindowThread = new Thread(ThreadStartingPoint);
                        _newWindowThread.Name = "caption";
                        _newWindowThread.SetApartmentState(ApartmentState.STA);
                        _newWindowThread.IsBackground = true;
                        _newWindowThread.Start();
                    }
                    else
                    {
                        MainWindow.MainInstance.SetRegister(true);
                        _captionWindow.SetDefaultLocation();
                        _captionWindow.ShowCaptionWindow();
                    }
                }
                else
                {
                    HideCaptionWindow();
                }
            });
        }


        /// <summary>
        /// Does nothing before the caption window exists. Otherwise it unregisters on the main
        /// window before hiding the caption window.
        /// </summary>
        private void HideCaptionWindow()
        {
            if (CaptionWindow is null)
            {
                return;
            }
            MainWindow.MainInstance.SetRegister(false);
            _captionWindow.HideCaptionWindow();
        }


        /// <summary>
        /// Caption window created on the caption thread. Reads from other threads go through the
        /// CaptionWindow property.
        /// </summary>
        private CaptionWindow _captionWindow;

        private Thread? _newWindowThread = null;
        /// <summary>
        /// Entry point of the caption thread. It creates and shows the window, registers it on the
        /// main window, clears isCreatingCaptionWindow, and then runs a dispatcher loop so the
        /// window stays responsive.
        /// </summary>
        private void ThreadStartingPoint()
        {
            _captionWindow = CaptionWindow.GetInstance();
            _captionWindow.ShowCaptionWindow();
            MainWindow.MainInstance.SetRegister(true);
            isCreatingCaptionWindow = false;
            // Captions may have been switched off while the window was being built. If the button
            // text has gone back to the closed label, the new window is hidden right away.
            Dispatcher.InvokeAsync(() =>
            {
                if (TxtCaption.Text == "字幕")
                {
                    Log.Debug("字幕窗口创建完成前就关闭了字幕");
                    HideCaptionWindow();
                }
            });
            // Blocks this thread and pumps its messages until its dispatcher is shut down; nothing
            // after this line runs before then.
            System.Windows.Threading.Dispatcher.Run();
        }

        /// <summary>
        /// The lock tips dialog from InviteH_LeftButtonUp, kept so ShowInviteH323 can close it
        /// before opening the H.323 invite window.
        /// </summary>
        private LockHostTips? _tips;

        /// <summary>
        /// Reacts only to role changes of the local account.
        /// </summary>
        private void OnUserRoleChanged(Attendee attendee)
        {
            if (attendee.accountId == GlobalMeetingInfo.LocalAccountId)
            {
                UpdateRole();
                // Handles losing host rights while captions are on and attendees may not use
                // subtitles. Captions are closed locally, a tip is shown, and the change is
                // reported with ControlCaption(false, false).
                if ((IsHost() == false && _isLastHost == true && (GlobalMeetingInfo.IsOpenCaption) && (GlobalMeetingInfo.Meeting.AttendeeSubtitlesStatus == false)))
                {
                    Log.Debug("[CaptionSwitch Debug]current caption switch status is true, so just close caption switch");
                    GlobalMeetingInfo.IsOpenCaption = false;
                    OnCaptionStateChanged(false);
                    InternalEvents.TriggerMainWindowTopTipChanged("主持人已关闭字幕权限");
                    CommandController.ControlCaption(false, false);
                }
                // Recorded after the check so the next change compares against this role.
                _isLastHost = IsHost();
            }
        }

        private void OnAttendeeListChanged(int attendeesCount)
        {
            Log.Debug($"参会人列表发生变更，参会人数量{attendeesCount}");
            // Render priority updates the count text ahead of lower-priority queued work.
            Dispatcher.InvokeAsync(() => AttendeeCount.Text = attendeesCount.ToString(), DispatcherPriority.Render);
        }

        /// <summary>
        /// Handles the reply to CLOSE_WAITING_ROOM. Any argument that is not a MessageEventArgs is
        /// ignored.
        /// </summary>
        private void MessageEvents_OnRspCloseWaitingRoom(object? sender, EventArgs e)
        {
            var eventArgs = e as MessageEventArgs;
            if (eventArgs is not null)
            {
                bool result = eventArgs.data.result;
                Log.Info(result);

                // Success marks the waiting room off in the shared meeting state. Both outcomes
                // show a tip.
                this.Dispatcher.InvokeAsync(() =>
                {
                    if (result == true)
                    {
                        GlobalMeetingInfo.Meeting.WaitingRoom = false;
                    }
                    InternalEvents.TriggerMainWindowTopTipChanged(result ? "已关闭等候室" : "关闭等候室失败");
                });


            }
        }

        /// <summary>
        /// Shows or hides the red error dot on the camera or microphone button when device
        /// permission is denied or restored; other device types are ignored.
        /// </summary>
        private void OnDevicePermissionDenied(XRTCDeviceType type, bool isVisible)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (type == XRTCDeviceType.XMediaDeviceTypeCamera)
                {
                    ErrorPointCamera.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (type == XRTCDeviceType.XMediaDeviceTypeMic)
                {
                    ErrorPointMic.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// Opens settings at the requested page when the RTC layer asks for it, for example the
        /// microphone page.
        /// </summary>
        private void OnOpenSettingDialog(int page)
        {
            ShowSettingWindow(page);
        }

        /// <summary>
        /// Decides whether the feedback button is shown, on a background task so the network call
        /// does not block the UI. Exceptions inside are logged, and TaskExceptionTrap observes the
        /// task.
        /// </summary>
        public void GetFeedbackStatus()
        {
            TaskExceptionTrap.LogExceptions(Task.Run(async () =>
            {
                try
                {
                    // Waits 2 s before reading meeting and connection state.
                    await Task.Delay(2000);
                    // Third-party sessions and sessions with a JWT token never show feedback, so
                    // the server is not asked.
                    if (GlobalMeetingInfo.IsThirdParty)
                    {
                        this.Dispatcher.Invoke(() => this.Feedback.Visibility = Visibility.Collapsed);
                        return;
                    }

                    if (GlobalMeetingInfo.RpcParam.jwtToken != null)
                    {
                        this.Dispatcher.Invoke(() => this.Feedback.Visibility = Visibility.Collapsed);
                        return;
                    }

                    // Without the RTC connection parameters there is no server address, and the
                    // button is left as it is.
                    if (RtcMessageController.RtcUrlParam is null)
                    {
                        return;
                    }
                    var builder = new UriBuilder(RtcMessageController.RtcUrlParam.url);
                    builder.Scheme = builder.Scheme.Replace("wss", "https");
                    builder.Scheme = builder.Scheme.Replace("ws", "http");
                    var url = builder.Scheme + "://" + builder.Host + ":" + builder.Port;
                    var httpUrl = $"{url}/user/sys/getSysConfig?configKey=FX_QRCODE_SWITCH";
                    var headers = new Dictionary<string, string>
                    {
                        { "X-Session-Id", GlobalMeetingInfo.RpcParam.sessionId },
                        { "X-Biz-Id", GlobalMeetingInfo.RpcParam.XBizId },
                        { "X-BIZ-VER", "1.9.0009" }
                    };

                    // Synchronous GET with session headers. The reply is parsed as
                    // ApiResponse<string>.
                    var result = HttpHelper.HttpGet(httpUrl, null, headers);
                    Log.Info("GetAccountInfo result:" + result);

                    ApiResponse<string> configResponse = result.ToEntity<ApiResponse<string>>();
                    if (configResponse != null)
                    {
                        // Only a reply with retcode 000000 is trusted. Then a biz of "0" hides the
                        // button and any other value shows it.
                        if (configResponse.retcode == "000000")
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                this.Feedback.Visibility = configResponse.biz == "0" ? Visibility.Collapsed : Visibility.Visible;
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetFeedbackStatus---ErrorMsg" + ex.ToJson());
                }
            }));
        }

        /// <summary>
        /// After the network recovers, waits 3 s on a pool thread and then tells the server the
        /// client has reconnected.
        /// </summary>
        private void XRTCCallbackEventsOnOnConnectionRecovery()
        {
            Task.Run(async () =>
            {
                await Task.Delay(3000);
                CommandController.SendCommand(new CommandArgs
                {
                    command = "NOTIFY_FX_RECONNECTED",
                });
            });
        }

        /// <summary>
        /// Reads the current camera and microphone lists and updates both buttons from their
        /// counts. Any failure is logged at debug level only.
        /// </summary>
        internal void CheckDeviceEnable()
        {
            try
            {
                var cameraList = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeCamera);
                Log.Debug("CheckDeviceEnable camera：" + cameraList.ToJson());
                var micList = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeMic);
                Log.Debug("CheckDeviceEnable mic：" + micList.ToJson());
                CheckCameraEnable(cameraList.Count);
                CheckMicEnable(micList.Count);
            }
            catch (Exception ex)
            {
                Log.Debug("CheckDeviceEnable出错：" + ex.Message);
            }
        }


        /// <summary>
        /// Updates shared camera state and the disabled overlay on the UI thread. A count of 0 or
        /// below marks the camera Disable, which makes Camera_MouseLeftButtonUp show the "no
        /// camera" tip.
        /// </summary>
        private void CheckCameraEnable(int cameraCount)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Log.Debug($"检查摄像头数量：{cameraCount}");
                if (cameraCount <= 0)
                {
                    LocalStateManagement.GetInstance().CameraStatus = LocalStateManagement.CameraStatusEnum.Disable;
                    CameraDisable.Visibility = Visibility.Visible;
                }
                else
                {
                    LocalStateManagement.GetInstance().CameraStatus = LocalStateManagement.CameraStatusEnum.Enable;
                    // Re-applies the on/off icon from the stored open flag. This also sends
                    // SWITCH_CAMERA with that state.
                    LocalCameraMute(!LocalStateManagement.GetInstance().IsCameraOpen);
                    CameraDisable.Visibility = Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// Microphone counterpart of CheckCameraEnable. With no device, all three microphone grids
        /// are hidden and only the disabled grid is made visible again.
        /// </summary>
        private void CheckMicEnable(int micCount)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Log.Debug($"检查麦克风：{micCount}");
                if (micCount <= 0)
                {
                    Log.Debug("检查麦克风：无可用设备");
                    LocalStateManagement.GetInstance().MicStatus = LocalStateManagement.MicStatusEnum.Disable;
                    SetAllAudioVolumesHide();
                    GridAudioDisable.Visibility = Visibility.Visible;
                }
                else
                {
                    LocalStateManagement.GetInstance().MicStatus = LocalStateManagement.MicStatusEnum.Enable;
                    // Re-applies the stored mic state through LocalAudioMute, which picks the
                    // right grid and, when muted, sends SOUND_SWITCH off.
                    LocalAudioMute(!LocalStateManagement.GetInstance().IsMicOpen);
                }
            });
        }
        /// <summary>
        /// Shared by Loaded and Unloaded, so the routed event decides which line is logged.
        /// </summary>
        private void ControlBarLoaded(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == FrameworkElement.UnloadedEvent)
            {
                Log.Debug($"ControlBar已经被卸载");
            }

            if (e.RoutedEvent == FrameworkElement.LoadedEvent)
            {
                Log.Debug($"ControlBar已经被加载，父控件：{(this.Parent as Panel)?.Name}");
            }
        }

        /// <summary>
        /// Logs the old and new parent panels. arg2 is the old parent passed by
        /// OnVisualParentChanged.
        /// </summary>
        private void ControlBarParentChanged(UIElement arg1, DependencyObject arg2)
        {
            Log.Debug($"控件{(arg1 as ControlBar)?.Name},最后父级{(arg2 as Panel)?.Name}，当前父级{((arg1 as ControlBar)?.Parent as Panel)?.Name}");
        }

        /// <summary>
        /// Switches the participants icon between its locked and unlocked image from
        /// GlobalMeetingInfo.Meeting.IsLock. The handler runs synchronously on the UI thread.
        /// </summary>
        private void MessageEvents_OnNotifyLockEvent(object sender, MessageEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                string image = "/Resources/svg/toolbar_participant.svg";
                if (GlobalMeetingInfo.Meeting.IsLock == true)
                {
                    image = "/Resources/svg/toolbar_participant_lock.svg";
                }
                this.SvgToolbarParticipant.Source = new Uri(image, UriKind.Relative);
            });
        }
        /// <summary>
        /// Raises the caption window above other windows when screen capture starts, if that window
        /// exists.
        /// </summary>
        private void XRTCCallbackEvents_OnScreenCaptureStarted()
        {
            Log.Debug("XRTCCallbackEvents_OnScreenCaptureStarted");
            Dispatcher.InvokeAsync(() =>
            {
                if (CaptionWindow is not null)
                {
                    CaptionWindow.SetTopMost();
                }
            });
        }
        /// <summary>
        /// The status is set to Stopped and then to Idle, so it ends at Idle. Only Started blocks
        /// ShareScreenSetting_MouseLeftButtonUp.
        /// </summary>
        private void XRTCCallbackEvents_OnScreenCaptureStoped(int reason)
        {
            LocalStateManagement.GetInstance().LocalSharingScreenStatus = LocalStateManagement.SharingScreenStatusEnum.Stopped;
            LocalStateManagement.GetInstance().LocalSharingScreenStatus = LocalStateManagement.SharingScreenStatusEnum.Idle;
        }

        /// <summary>
        /// Pushes a new mic level to the volume meter only when it changed and the mic is open. A
        /// value dropped while muted is not stored, so the same value is applied later once the mic
        /// opens.
        /// </summary>
        private void OnLocalUserVoiceVolume(int volume)
        {
            if (_currentVolume != volume)
            {
                if (!LocalStateManagement.GetInstance().IsMicOpen)
                {
                    Log.Info("收到音量回调时，麦克风已关闭");
                    return;
                }

                MicVolume.Volume = volume;

                _currentVolume = volume;
            }
        }

        /// <summary>
        /// Routes a device-count update to the camera or microphone check; other device types are
        /// ignored.
        /// </summary>
        private void UpdateDeviceCount(XRTCDeviceType deviceType, int deviceCount)
        {
            if (deviceType == XRTCDeviceType.XMediaDeviceTypeCamera)
            {
                CheckCameraEnable(deviceCount);
            }
            else if (deviceType == XRTCDeviceType.XMediaDeviceTypeMic)
            {
                CheckMicEnable(deviceCount);
            }
        }

        /// <summary>
        /// Refreshes the mic or speaker list when a device changes, but only while the audio popup
        /// is open; otherwise ShowAudioPopup fills the lists when it opens.
        /// </summary>
        private void OnDeviceChange(string deviceId, XRTCDeviceType deviceType, XRTCDeviceState state)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (!this.Audio_Popup.IsOpen)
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
            });
        }



        /// <summary>
        /// Updates the chat badge. For example, 0 hides it, 7 shows "7" at width 16, 42 shows "42"
        /// at width 24, and 100 or more shows "99+".
        /// </summary>
        internal void ShowUnreadMessage(int unreadCount)
        {
            this.UnReadCount.Text = unreadCount >= 100 ? "99+" : unreadCount.ToString();

            this.BorderUnRead.Width = unreadCount < 10 ? 16 : 24;

            this.BorderUnRead.Visibility = unreadCount == 0 ? Visibility.Collapsed : Visibility.Visible;
        }


        /// <summary>
        /// Runs on every meeting-info notification. It also decides whether the mic is opened
        /// automatically the first time.
        /// </summary>
        private void OnNotifyMeetingInfo(object sender, MessageEventArgs e)
        {
            UpdateRole();

            Dispatcher.InvokeAsync(() =>
            {
                if (CameraAndMicrophonePermissionChecker.IsMicrophonePermissionGranted())
                {
                    Log.Debug($"有权限：isFirstIn: {isFirstIn} SoundForbid: {GlobalMeetingInfo.Meeting.SoundForbid}");
                    // The automatic open is tried once, on the first notification where sound is
                    // not forbidden. While SoundForbid is true, isFirstIn stays true and a later
                    // notification can still open the mic.
                    if (isFirstIn && !GlobalMeetingInfo.Meeting.SoundForbid)
                    {
                        // Cleared before the attendee check. An attendee joining while all sound
                        // is off therefore never gets the automatic open later either.
                        isFirstIn = false;
                        if (IsAttendee() && GlobalMeetingInfo.Meeting.AllSoundOff)
                        {
                            return;
                        }
                        MainWindow.Instance().MeetingRoom?.ControlAudio(true);
                    }
                }
                else
                {
                    // Without microphone permission, the permission check runs instead and the
                    // first-join flag is left untouched.
                    CameraAndMicrophonePermissionChecker.CheckDevicPermission();
                }
            });
            
        }

        /// <summary>
        /// Account ids counted on the waiting-room badge. A leave event lowers the count only for
        /// ids in this list.
        /// </summary>
        public List<string> waitingRoomTipsAid = new List<string>();

        /// <summary>
        /// Refreshes role-dependent UI on the UI thread: the end button text and the security popup
        /// entries. Host sees all of them; the IsLianXiHost role sees the panel and the lock box
        /// only.
        /// </summary>
        private void UpdateRole()
        {
            Dispatcher.InvokeAsync(() =>
            {
                EndMeetingText.Text = IsHost() ? "结束会议" : "离开会议";
                WaterMarkPanel.Visibility = GlobalMeetingInfo.IsHost() || GlobalMeetingInfo.IsLianXiHost() ? Visibility.Visible : Visibility.Collapsed;
                WaterMarkCbx.Visibility = GlobalMeetingInfo.IsHost() ? Visibility.Visible : Visibility.Collapsed;
                WaitingRoomCbx.Visibility = GlobalMeetingInfo.IsHost() ? Visibility.Visible : Visibility.Collapsed;
                LockMeetingCbx.Visibility = GlobalMeetingInfo.IsHost() || GlobalMeetingInfo.IsLianXiHost() ? Visibility.Visible : Visibility.Collapsed;

                // An attendee loses access to the security popup, so it is closed if open.
                if (GlobalMeetingInfo.IsAttendee() && this.WaterMarkPop.IsOpen)
                {
                    this.WaterMarkPop.IsOpen = false;
                }
            });
        }
        /// <summary>
        /// Sets the camera on/off icons. It sends SWITCH_CAMERA with the state each time, including
        /// when CheckCameraEnable re-applies the stored state.
        /// </summary>
        private void LocalCameraMute(bool isMute)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (isMute)
                {
                    CameraOn.Visibility = Visibility.Collapsed;
                    CameraOff.Visibility = Visibility.Visible;
                }
                else
                {
                    CameraOn.Visibility = Visibility.Visible;
                    CameraOff.Visibility = Visibility.Collapsed;
                }

                // The server is told about every camera state change, including repeated states.
                CommandController.SendCommand(new CommandArgs
                {
                    command = "SWITCH_CAMERA",
                    data = new { status = isMute ? "off" : "on" },
                });
            });
        }

        /// <summary>
        /// RTC callback for each captured audio frame. When sending is enabled, the frame is
        /// counted for the audio check and forwarded through CommandController.
        /// </summary>
        private void LocalAudioFrameCallback(byte[] data, bool speexEncoded)
        {
            if (send)
            {
                _count++;
                CommandController.SendAudioData(data);
            }
        }

        /// <summary>
        /// Reacts to the mic being muted or unmuted by the RTC layer. On mute it stops audio
        /// measuring, clears any audio error and tells the server the mic is off.
        /// </summary>
        private void LocalAudioMute(bool isMute)
        {
            Log.Debug($"麦克风状态变更，isMute：{isMute}");
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // All three grids are hidden first so exactly one (off or on) is visible
                // afterwards.
                SetAllAudioVolumesHide();
                MicVolume.Enable(!isMute);
                if (isMute)
                {
                    // switchMic false marks this stop as a plain mute in the log line.
                    this.StopTiming(false);
                    showAudioError = false;
                    InternalEvents.TriggerRtcCloseByAudio(false);
                    this.GridAudioOff.Visibility = Visibility.Visible;
                }
                else
                {
                    this.GridAudioOn.Visibility = Visibility.Visible;
                }

                // Only "off" is sent here; "on" is sent by SendFirstLocalAudioFrame once audio
                // actually flows.
                if (isMute)
                {
                    CommandController.SendCommand(new CommandArgs
                    {
                        command = "SOUND_SWITCH",
                        data = new { status = "off" }
                    });
                }
            });
        }

        /// <summary>
        /// Called when the first audio frame after unmuting is sent. It tells the server sound is
        /// on and starts a measuring window from now.
        /// </summary>
        private void SendFirstLocalAudioFrame()
        {
            CommandController.SendCommand(new CommandArgs
            {
                command = "SOUND_SWITCH",
                data = new { status = "on" }
            });
            this.StartTiming();
            _lastUnmuteTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Builds the stalled-audio check. Every sixth tick it compares the milliseconds since the
        /// window began with the audio those frames represent (each frame counts as 40 ms) and
        /// raises or clears the error.
        /// </summary>
        private void InitAudioTimer()
        {
            _audioTimer = new System.Timers.Timer(1000);
            _audioTimer.Elapsed += (sender, e) =>
            {
                _audioCountdown--;
                if (_audioCountdown <= 0)
                {
                    var now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    if (_lastUnmuteTime > 0)
                    {
                        var span = now - _lastUnmuteTime;
                        // For example, 150 frames give 6000 ms. Against a 6000 ms span the gap is
                        // 0 and the audio is fine; 20 frames give 800 ms, a gap of 5200, which
                        // raises the error.
                        var audioDurationMs = _count * 40;
                        // A gap of 5000 ms or more, in either direction, counts as broken audio.
                        if (Math.Abs(span - audioDurationMs) >= 5000)
                        {
                            // The error is raised only on the transition, not on each failing
                            // check.
                            if (!showAudioError)
                            {
                                showAudioError = true;
                                InternalEvents.TriggerRtcCloseByAudio(true);
                            }

                            Log.Error($"6s检测一次，时间：{span}，中间发送了：{_count}次音频，音频时长：{audioDurationMs}");
                        }
                        else
                        {
                            // A passing check clears a previously raised error once.
                            if (showAudioError)
                            {
                                InternalEvents.TriggerRtcCloseByAudio(false);
                                showAudioError = false;
                            }
                            Log.Debug($"6s检测一次，时间：{span}，中间发送了：{_count}次音频，音频时长：{audioDurationMs}");
                        }
                    }
                    // reset false keeps showAudioError across windows, so the next check can still
                    // detect a recovery. A new window then starts from now with a zero count.
                    StopTiming(false, false);
                    _lastUnmuteTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    StartTiming();
                }
            };
        }

        /// <summary>
        /// Starts a fresh 6-tick window; _count and _lastUnmuteTime are set by the callers.
        /// </summary>
        private void StartTiming()
        {
            _audioCountdown = 6;
            _audioTimer.Start();
        }

        /// <summary>
        /// Logs the finished window, clears the frame count and stops the timer. reset true also
        /// forgets any raised audio error; switchMic only changes the log line.
        /// </summary>
        private void StopTiming(bool switchMic, bool reset = true)
        {
            var now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            if (_lastUnmuteTime > 0)
            {
                Log.Info($"是否切换了麦克风：{switchMic}，麦克风开了{now - _lastUnmuteTime}，中间发送了{_count}次音频，音频时长{_count * 40}");
            }

            _count = 0;
            _audioTimer?.Stop();
            _audioCountdown = 6;
            if (reset)
            {
                showAudioError = false;
            }
        }

        /// <summary>
        /// Hidden rather than collapsed, so the button keeps its layout size while the grids swap.
        /// </summary>
        private void SetAllAudioVolumesHide()
        {
            this.GridAudioOff.Visibility = Visibility.Hidden;
            this.GridAudioOn.Visibility = Visibility.Hidden;
            this.GridAudioDisable.Visibility = Visibility.Hidden;
        }

        /// 是否静音
        private void Mute_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any click clears the mic error dot and its flag before anything else.
            if (DeviceErrorList.MicroPhoneError)
            {
                DeviceErrorList.MicroPhoneError = false;
                ErrorPointMic.Visibility = Visibility.Collapsed;
            }
            // With no usable mic, only a tip is shown.
            if (LocalStateManagement.GetInstance().MicStatus == LocalStateManagement.MicStatusEnum.Disable)
            {
                Log.Debug("点击麦克风：无可用设备");

                InternalEvents.TriggerMainWindowTopTipChanged("无可用麦克风");
                return;
            }
            // Toggles the mic through the meeting room, based on the stored open flag.
            MainWindow.Instance().MeetingRoom?.ControlAudio(!LocalStateManagement.GetInstance().IsMicOpen);
        }

        private void AudioSetting_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }


        /// 是否关闭摄像头
        private void Camera_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The error dot is cleared even when the debounce below drops the click.
            if (DeviceErrorList.CameraError)
            {
                DeviceErrorList.CameraError = false;
                ErrorPointCamera.Visibility = Visibility.Collapsed;
            }
            var now = DateTime.Now;
            // Debounce: for example, clicks at 0 ms and 300 ms toggle once, because the second
            // comes within 500 ms and is marked handled.
            if ((now - _lastClickTime).TotalMilliseconds < MinClickInterval)
            {
                e.Handled = true;
                return;
            }
            _lastClickTime = now;
            if (LocalStateManagement.GetInstance().CameraStatus == LocalStateManagement.CameraStatusEnum.Disable)
            {
                Log.Debug("点击摄像头：无可用设备");

                InternalEvents.TriggerMainWindowTopTipChanged("无可用摄像头");
                return;
            }

            // Asks for the opposite of the stored camera state. The icons change later, when
            // LocalCameraMute is called back.
            InternalEvents.TriggerSwitchLocalCamera(!LocalStateManagement.GetInstance().IsCameraOpen);
        }

        /// 共享屏幕
        private void ShareScreenSetting_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Log.Debug("点击了工具栏-共享屏幕");
            // A share cannot start while the local share is Started, or while another attendee's
            // sharingAid is set.
            if (LocalStateManagement.GetInstance().LocalSharingScreenStatus == LocalStateManagement.SharingScreenStatusEnum.Started)
            {
                Log.Info($"上一次共享还未结束，不允许下一次共享");
                return;
            }

            if (!string.IsNullOrEmpty(GlobalMeetingInfo.Meeting.sharingAid))
            {
                InternalEvents.TriggerMainWindowTopTipChanged("他人正在共享，你无法发起共享", 3, 1);
                return;
            }

            // Only one share picker window exists at a time; ShareWindowClosed clears the field so
            // the next click can create a new one.
            if (_shareWindow == null)
            {
                _shareWindow = new ShareScreenWindow();
                _shareWindow.Owner = MainWindow.Instance();
                _shareWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _shareWindow.ShowInTaskbar = false;
                _shareWindow.Closed += ShareWindowClosed;
                _shareWindow.Show();
            }
            else
            {
                Log.Debug("点击了工具栏-共享选择框已存在");
            }
        }

        /// <summary>
        /// Clears the picker reference so ShareScreenSetting_MouseLeftButtonUp can open a new one.
        /// </summary>
        private void ShareWindowClosed(object? sender, EventArgs e)
        {
            Log.Info("共享选择框关闭了");
            _shareWindow = null;
        }

        /// <summary>
        /// Shows OccupyShareDialog modally.
        /// </summary>
        private void occupyOtherShare()
        {
            OccupyShareDialog occupyShareDialog = new OccupyShareDialog();
            occupyShareDialog.ShowDialog();
        }

        /// AI服务
        private void AIService_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Log.Info("点击了AI服务");
            // Attach and Init run before the popup opens, so the popup shows a view that is
            // already set up.
            AIServiceViewCtr.Attach(AIServicePop);
            AIServiceViewCtr.Init(0);
            AIServicePop.IsOpen = true;
        }

        /// 邀请
        private void Invite_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The H.323 option is offered only to a host whose session has useH323Window equal to
            // 1. Without it, the click goes straight to the copy flow instead of opening the
            // invite popup.
            if (IsHost())
            {
                this.InviteHBtn.Visibility = GlobalMeetingInfo.RpcParam.useH323Window == 1 ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                this.InviteHBtn.Visibility = Visibility.Collapsed;
            }
            if (InviteHBtn.Visibility == Visibility.Collapsed)
            {
                CopyOpt();
            }
            else
            {
                InvitePop.IsOpen = true;
            }
        }

        /// <summary>
        /// Invite by copying meeting info. In a locked meeting, hosts and the IsLianXiHost role get
        /// a tips dialog whose action copies through the main window, and others get a notice only.
        /// Unlocked meetings open InviteWindow. All three dialogs are modal.
        /// </summary>
        private void CopyOpt()
        {
            Log.Info("点击了邀请");
            if (GlobalMeetingInfo.Meeting.IsLock)
            {
                string inviteTips = "邀请参会人";
                if (IsHost() || IsLianXiHost())
                {
                    LockHostTips tips = new LockHostTips()
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        ShowInTaskbar = false,
                        Topmost = true,
                        TipsType = inviteTips,
                        OptType = "复制",
                        OptAct = MainWindow.Instance().CopyOpt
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
                        TipsType = inviteTips
                    };
                    tips.ShowDialog();
                }
            }
            else
            {
                InviteWindow inviteWindow = new InviteWindow()
                {
                    Owner = MainWindow.Instance(),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ShowInTaskbar = false,
                    Topmost = true,
                    CopyAct = MainWindow.Instance().CopyOpt
                };
                inviteWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Copy entry inside the invite popup; it runs the same flow as a direct invite.
        /// </summary>
        private void CpyOptBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CopyOpt();
        }

        /// <summary>
        /// H.323 invite. Attendees are refused with a tip; in a locked meeting only hosts and the
        /// IsLianXiHost role continue, through a tips dialog.
        /// </summary>
        private void InviteH_LeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (GlobalMeetingInfo.IsAttendee())
            {
                InternalEvents.TriggerMainWindowTopTipChanged("操作失败，无权限");
                return;
            }
            if (GlobalMeetingInfo.Meeting.IsLock)
            {
                string inviteTips = "邀请H.323设备入会";
                if (IsHost() || IsLianXiHost())
                {
                    // Stored in _tips so ShowInviteH323, run as the dialog's action, can close it
                    // first.
                    _tips = new LockHostTips()
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        ShowInTaskbar = false,
                        Topmost = true,
                        TipsType = inviteTips,
                        OptType = "邀请",
                        OptAct = ShowInviteH323
                    };
                    _tips.ShowDialog();
                }
                else
                {
                    InternalEvents.TriggerMainWindowTopTipChanged("操作失败，无权限");
                }
            }
            else
            {
                ShowInviteH323();
            }
        }

        /// <summary>
        /// Opens the H.323 invite window modally after closing any lock tips dialog.
        /// </summary>
        private void ShowInviteH323()
        {
            _tips?.Close();
            InviteHwin inviteH = new InviteHwin()
            {
                Owner = MainWindow.Instance(),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                Topmost = true
            };
            inviteH.ShowDialog();
        }

        /// <summary>
        /// Three-way toggle for the members list. A visible floating members window is emptied and
        /// hidden, a visible side tab is closed, and otherwise tab 1 is selected.
        /// </summary>
        private void Participant_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (MembersWindow.GetInstance().IsVisible)
            {
                Log.Info("点击了成员管理，需要关闭成员管理弹窗");
                MembersWindow.GetInstance().RemoveMemberWidget();
                MembersWindow.GetInstance().Hide();
            }
            else if (MembersWidget.GetInstance().IsVisible)
            {
                Log.Info("点击了成员管理，需要关闭侧边栏成员管理tab");
                MainWindow.Instance().CloseTab(1);
            }
            else
            {
                Log.Info("点击了成员管理，需要展示侧边栏成员管理tab");
                PinTabEvent.SetSelectTab(1);
            }
        }

        /// <summary>
        /// Caption button. When captions are on it closes them at once; otherwise it asks to open
        /// them, unless the trial has timed out, in which case it shows the equity dialog.
        /// </summary>
        private void Caption_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Log.Debug($"[CaptionSwitch Debug]clicked caption button on control bar, current caption swtich status:{GlobalMeetingInfo.IsOpenCaption}");

            Log.Debug("点击了字幕开关");
            if (GlobalMeetingInfo.IsOpenCaption == true)
            {
                Log.Debug("[CaptionSwitch Debug]current caption switch status is true, so just close caption switch");
                GlobalMeetingInfo.IsOpenCaption = false;
                // Closing is applied locally first; the server is then told through
                // ControlCaption(false, false).
                OnCaptionStateChanged(false);
                InternalEvents.TriggerMainWindowTopTipChanged("您已关闭字幕");
                //通知远端开关状态
                CommandController.ControlCaption(false, false);
            }
            else//开启
            {
                // Open requests are debounced. For example, a second click 200 ms after the last
                // request is dropped.
                TimeSpan sp = DateTime.Now - _lastClickCaptionTime;
                if (sp.TotalMilliseconds < CaptionClickInterval)
                {
                    e.Handled = true;
                    Log.Debug("打开字幕操作太快");
                    return;
                }

                Log.Debug($"[CaptionSwitch Debug]trial time out have been triggered:{GlobalMeetingInfo.Meeting.InformTrialTimeout}");
                if (GlobalMeetingInfo.Meeting.InformTrialTimeout == false)
                {
                    Log.Debug("[CaptionSwitch Debug]haven't been informed time out,so open caption switch");
                    // The click time is recorded only when a request is actually sent, so the
                    // dialog branch does not start the debounce.
                    _lastClickCaptionTime = DateTime.Now;
                    //通知远端开关状态
                    CommandController.ControlCaption(true, true);
                }
                else
                {
                    Log.Debug("[CaptionEquity Debug]received trial time out notification, so process caption switch in local host");
                    // Missing account info is fetched before the equity check below. Third-party
                    // sessions skip this, since they are treated as entitled anyway.
                    if (GlobalMeetingInfo.Account == null && !GlobalMeetingInfo.IsThirdParty)
                    {
                        Log.Debug("[CaptionEquity Debug]account information is null");
                        GlobalMeetingInfo.UpdateAccountInfo();
                    }

                    Log.Debug($"[CaptionEquity Debug]current meeting has no equity, equityStatus:{GlobalMeetingInfo.Meeting.equityStatus}, remainTime:{GlobalMeetingInfo.Meeting.TrialRemainingTime}");
                    // The dialog centers on the main window when it is visible, otherwise on the
                    // screen. It is initialised with true when the account has caption equity or
                    // the session is third-party.
                    CaptionTrailTimeOutDialog dialog = new CaptionTrailTimeOutDialog();
                    dialog.Owner = MainWindow.Instance();
                    dialog.WindowStartupLocation = MainWindow.Instance().IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;

                    //获取服务端保存的用户信息
                    if (GlobalMeetingInfo.Account is { UserCaptionEquity: true } || GlobalMeetingInfo.IsThirdParty)
                    {
                        Log.Debug("[CaptionEquity Debug]current user has equity");
                        dialog.Init(true);
                    }
                    else
                    {
                        Log.Debug("[CaptionEquity Debug]current user has no equity");
                        dialog.Init(false);
                    }
                    dialog.ShowDialog();
                }
            }

        }

        /// <summary>
        /// Same three-way toggle as the members button, for the chat view on tab 2. Any click also
        /// clears the unread badge.
        /// </summary>
        private void Chat_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ChatWindow.GetInstance().IsVisible)
            {
                Log.Info("点击了聊天，需要关闭聊天弹窗");
                ChatWindow.GetInstance().RemoveChatWidget();
                ChatWindow.GetInstance().Hide();
            }
            else if (ChatView.GetInstance().IsVisible)
            {
                Log.Info("点击了聊天，需要关闭侧边栏聊天tab");
                MainWindow.Instance().CloseTab(2);
            }
            else
            {
                Log.Info("点击了聊天，需要展开侧边栏聊天tab");
                PinTabEvent.SetSelectTab(2);
            }

            ShowUnreadMessage(0);
        }

        /// <summary>
        /// Opens settings on page 0. The camera and audio test entries open pages 1 and 2.
        /// </summary>
        private void Setting_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Log.Info("点击了设置");
            ShowSettingWindow(0);
        }

        /// <summary>
        /// Picks the feedback dialog from IsMilefenUser and shows it modally, topmost and centered
        /// on the main window.
        /// </summary>
        private void Feedback_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Window dialog = new Window();
            var isMilefen = GlobalMeetingInfo.Meeting.IsMilefenUser;
            Log.Info($"点击了用户反馈，是否是讯飞用户：{isMilefen}");
            if (isMilefen)
            {
                dialog = new FeedbackDialog();
            }
            else
            {
                dialog = new FeedbackOutsideDialog();
            }
            dialog.Owner = MainWindow.Instance();
            dialog.Topmost = true;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
        }

        private void TestAudio(object sender, MouseButtonEventArgs e)
        {
            ShowSettingWindow(2);
        }


        /// <summary>
        /// Switches the microphone from the popup list. The popup closes first, an empty selection
        /// does nothing, and picking the already-current concrete device does nothing.
        /// </summary>
        private void MicPopItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Audio_Popup.IsOpen = false;
            var micItem = ListViewMic.SelectedItem as HardwareInfo;
            if (micItem == null)
            {
                return;
            }
            if (micItem.CurrentDevice == 1 && micItem.DeviceId != "")
            {
                Log.Debug("不切换，还是上次选中的mic");
                return;
            }
            // An empty DeviceId is the follow-system entry. It is resolved to the current default
            // device, and the switch is made only if one is reported.
            if (micItem.DeviceId == "")
            {
                var deviceId = XRTCApi.GetDefaultAudioDevice(XRTCDeviceType.XMediaDeviceTypeMic);
                Log.Info("切换mic，deviceId：" + deviceId);
                if (!string.IsNullOrEmpty(deviceId))
                {
                    XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeMic, deviceId);
                }
            }
            else if (ListViewMic.SelectedItem is HardwareInfo)
            {
                Log.Info($"切换mic，名称：{micItem.Name}，deviceId：{micItem.DeviceId}");
                XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeMic, micItem.DeviceId);
                AudioControl.ApplyVoiceEnhanceConfiguration(AudioControl.EnableVoiceEnhance);
            }

            // The chosen id, empty for follow-system, is stored in the registry, and the
            // follow-system flag is set from it.
            RegistryHelper.WriteValue("device\\", "default_mic", micItem.DeviceId);
            XRTCApi.MicConsistentWithSystem = string.IsNullOrEmpty(micItem.DeviceId);
            // A new device restarts the frame-based audio check so frames from the old device do
            // not skew it.
            ReSetAudioTimer();
        }

        /// <summary>
        /// Opens the audio popup and fills its mic and speaker lists. The click is marked handled.
        /// </summary>
        private void ShowAudioPopup(object sender, MouseButtonEventArgs e)
        {
            Log.Info($"打开了音频选项");
            e.Handled = true;
            var nowTimestamp = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            // A click within 200 ms of the popup closing is ignored, so the same click that
            // dismissed the popup does not reopen it.
            if (nowTimestamp - _lastAudioPopCloseTime < 200)
            {
                Log.Info($"音频选项弹框刚刚才关闭");
                return;
            }
            Audio_Popup.IsOpen = true;
            AudioControl.SetMicList(ListViewMic);
            AudioControl.SetSpeakerList(ListViewSpeaker);
        }

        private void AudioPopClosed(object? sender, EventArgs e)
        {
            _lastAudioPopCloseTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }
        /// <summary>
        /// Speaker counterpart of MicPopItem_PreviewMouseLeftButtonUp, with the same follow-system
        /// and already-current rules. The audio timer is not reset here.
        /// </summary>
        private void SpeakerPopItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Audio_Popup.IsOpen = false;
            var speakerItem = this.ListViewSpeaker.SelectedItem as HardwareInfo;
            if (speakerItem == null)
            {
                return;
            }
            if (speakerItem.CurrentDevice == 1 && speakerItem.DeviceId != "")
            {
                Log.Debug("不切换，还是上次选中的speaker");
                return;
            }
            if (speakerItem.DeviceId == "")
            {
                var deviceId = XRTCApi.GetDefaultAudioDevice(XRTCDeviceType.XMediaDeviceTypeSpeaker);
                Log.Info($"切换speaker，deviceId：{deviceId}");
                if (!string.IsNullOrEmpty(deviceId))
                {
                    XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeSpeaker, deviceId);
                }
            }
            else if (this.ListViewSpeaker.SelectedItem is HardwareInfo)
            {
                Log.Info($"切换speaker，名称：{speakerItem.Name}，deviceId：{speakerItem.DeviceId}");
                XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeSpeaker, speakerItem.DeviceId);
                AudioControl.ApplyVoiceEnhanceConfiguration(AudioControl.EnableVoiceEnhance);
            }

            RegistryHelper.WriteValue("device\\", "default_speaker", speakerItem.DeviceId);
            XRTCApi.SpeakerConsistentWithSystem = string.IsNullOrEmpty(speakerItem.DeviceId);
        }

        private void TestCamera(object sender, MouseButtonEventArgs e)
        {
            ShowSettingWindow(1);
        }

        /// <summary>
        /// Opens the modal settings window on the given page, unless one is already open.
        /// </summary>
        private void ShowSettingWindow(int page)
        {
            if (isSettingWindowOpen == false)
            {
                isSettingWindowOpen = true;
                SettingWindow settingWindow = new();
                settingWindow.Owner = MainWindow.Instance();
                settingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                settingWindow.SetPage(page);
                // The flag is cleared only when the window closes.
                settingWindow.Closed += (s, args) => { isSettingWindowOpen = false; };
                settingWindow.ShowDialog();
            }
            else
            {
                Console.WriteLine("窗口已存在");
            }
        }

        /// <summary>
        /// Opens the camera popup and fills its camera and quality lists, with the same 200 ms
        /// reopen guard as the audio popup.
        /// </summary>
        private void ShowCameraPopup(object sender, MouseButtonEventArgs e)
        {
            Log.Info($"打开摄像头选项，cameraPop is open：{Camera_Popup.IsOpen}");
            e.Handled = true;
            var nowTimestamp = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            if (nowTimestamp - _lastCameraPopCloseTime < 200)
            {
                Log.Info($"摄像头选项弹框刚刚才关闭");
                return;
            }
            Camera_Popup.IsOpen = true;
            CameraControl.SetCameraList(ListViewCamera);
            CameraControl.SetQualityList(ListViewQuaility);
        }


        private void CameraPopClosed(object? sender, EventArgs e)
        {
            _lastCameraPopCloseTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Switches the camera to the selected item, unless nothing is selected or the item is
        /// already current.
        /// </summary>
        private void CameraPopItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Camera_Popup.IsOpen = false;
            var cameraItem = ListViewCamera.SelectedItem as HardwareInfo;
            if (cameraItem == null)
            {
                Log.Debug("不切换，选中的camera为空");
                return;
            }
            if (cameraItem.CurrentDevice == 1)
            {
                Log.Debug("不切换，还是上次选中的camera");
                return;
            }
            if (ListViewCamera.SelectedItem is HardwareInfo)
            {
                Log.Info($"切换camera，名称：{cameraItem.Name}，deviceId：{cameraItem.DeviceId}");
                XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeCamera, cameraItem.DeviceId);
            }
        }

        /// <summary>
        /// Sets the video encoding quality by matching the item's display name against the three
        /// known labels. Any other name changes nothing.
        /// </summary>
        private void QualityPopItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Camera_Popup.IsOpen = false;
            var qualityItem = ListViewQuaility.SelectedItem as HardwareInfo;

            if (qualityItem == null)
            {
                Log.Debug("不切换，选中的quality为空");
                return;
            }
            if (qualityItem.CurrentDevice == 1)
            {
                Log.Debug("不切换，还是上次选中的quality");
                return;
            }
            if (qualityItem != null)
            {
                if ("超清（1080P）".Equals(qualityItem.Name))
                {
                    XRTCApi.setVideoEncQuality(IEM_VideoEncQuality.VideoResolution_1080P);
                }
                else if ("高清（720P）".Equals(qualityItem.Name))
                {
                    XRTCApi.setVideoEncQuality(IEM_VideoEncQuality.VideoResolution_720P);
                }
                else if ("标清（480P）".Equals(qualityItem.Name))
                {
                    XRTCApi.setVideoEncQuality(IEM_VideoEncQuality.VideoResolution_480P);
                }
            }

        }

        /// <summary>
        /// The open share picker, or null; see ShareWindowClosed.
        /// </summary>
        private ShareScreenWindow? _shareWindow;

        /// <summary>
        /// Range 2 limits viewing of the share to the host; range 1 in ShareRangeAll opens it to
        /// everyone, matching the icons in ShowShareRangePop.
        /// </summary>
        private void ShareRangeHost(object sender, MouseButtonEventArgs e)
        {
            SendShareRaneCommand(2);
        }
        private void ShareRangeAll(object sender, MouseButtonEventArgs e)
        {
            SendShareRaneCommand(1);
        }
        /// <summary>
        /// Closes the range popup and sends SET_SHARE_RANGE with the chosen range.
        /// </summary>
        private void SendShareRaneCommand(int range)
        {
            this.ShareRangePop.IsOpen = false;
            CommandController.SendCommand(new CommandArgs
            {
                command = "SET_SHARE_RANGE",
                data = new { shareRange = range }
            },true);
        }

        /// <summary>
        /// Marks the current range with its check icon and then opens the popup. A range other than
        /// 1 or 2 shows neither icon.
        /// </summary>
        private void ShowShareRangePop(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true; // 阻止事件冒泡
            var range = GlobalMeetingInfo.Meeting.ShareRange;
            ImageShareAll.Visibility = range == 1 ? Visibility.Visible : Visibility.Hidden;
            ImageShareOnlyHost.Visibility = range == 2 ? Visibility.Visible : Visibility.Hidden;
            if (ShareRangePop.IsOpen==false)
            {
                this.ShareRangePop.IsOpen = true;
            }
        }

        /// <summary>
        /// Unknown meeting or unknown local user counts as attendee, while the host checks below
        /// return false in those cases.
        /// </summary>
        private bool IsAttendee()
        {
            if (GlobalMeetingInfo.Meeting == null)
            {
                return true;
            }

            var currentUser = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
            if (currentUser == null)
            {
                return true;
            }

            return RoleEnumHelper.IsAttendee(currentUser.role);
        }

        /// <summary>
        /// True only when the meeting and the local attendee are known and the role is host.
        /// </summary>
        private bool IsHost()
        {
            if (GlobalMeetingInfo.Meeting == null)
            {
                return false;
            }

            var currentUser = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
            if (currentUser == null)
            {
                return false;
            }

            return RoleEnumHelper.IsHost(currentUser.role);
        }

        /// <summary>
        /// Same lookup as IsHost, testing the IsLianXiHost role instead.
        /// </summary>
        private bool IsLianXiHost()
        {
            if (GlobalMeetingInfo.Meeting == null)
            {
                return false;
            }

            var currentUser = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
            if (currentUser == null)
            {
                return false;
            }

            return RoleEnumHelper.IsLianXiHost(currentUser.role);
        }

        private void OnEndMeetingClick(object sender, MouseButtonEventArgs e)
        {
            Log.Info($"点击了结束会议按钮");
            ShowEndMeetingDiaolog();
        }

        /// <summary>
        /// Public so other code can show the same modal end-meeting dialog the button shows.
        /// </summary>
        public void ShowEndMeetingDiaolog()
        {
            EndMeetingDialog dialog = new EndMeetingDialog();
            dialog.Owner = MainWindow.Instance();
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
        }

        private void MouseEnterEndMeeting(object sender, MouseEventArgs e)
        {
            EndMeetingText.Foreground = _textBrush2;
        }

        private void MouseLeaveEndMeeting(object sender, MouseEventArgs e)
        {
            EndMeetingText.Foreground = _textBrush1;
        }

        /// <summary>
        /// true restarts the countdown from 3 and starts the auto-hide timer. false stops the timer
        /// and shows the bar right away.
        /// </summary>
        internal void HideDelay(bool hide)
        {
            if (hide)
            {
                countdown = 3;
                this.timer.Start();
            }
            else
            {
                this.timer.Stop();
                this.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Each tick lowers the countdown. At 0 the bar collapses, but only if the main window is
        /// maximized, and the timer stops either way.
        /// </summary>
        private void InitTimer()
        {
            this.timer = new System.Timers.Timer(1000);
            this.timer.Elapsed += (sender, e) =>
            {
                countdown--;
                if (countdown <= 0)
                {
                    // The timer fires on a pool thread, so the visibility check and change go
                    // through the UI dispatcher.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (MainWindow.Instance().WindowState == WindowState.Maximized)
                        {
                            this.Visibility = Visibility.Collapsed;
                        }
                    });
                    this.timer.Stop();
                }
            };
        }




        /// 父元素发生了变化
        public event Action<UIElement ,DependencyObject> OnParentChanged;
        /// <summary>
        /// Runs the base behaviour first and then reports the old parent to OnParentChanged
        /// subscribers.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            OnParentChanged?.Invoke(this, oldParent);
        }



        private void ShowWaterMarkPop(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Opens the security popup. It sends a watermark status query, then sets all three boxes
        /// from the meeting state cached at that moment.
        /// </summary>
        private void WaterMarkPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //查询水印状态
            CommandController.SendCommand(new CommandArgs
            {
                command = "QUERY_SCREEN_WATERMARK_SWITCH"
            });
            this.WaterMarkCbx.IsChecked = GlobalMeetingInfo.Meeting.ScreenWatermark;
            this.WaitingRoomCbx.IsChecked = GlobalMeetingInfo.Meeting.WaitingRoom;
            this.LockMeetingCbx.IsChecked = GlobalMeetingInfo.Meeting.IsLock;
            this.WaterMarkPop.IsOpen = true;
        }


        /// <summary>
        /// Turning the watermark on either starts it directly, or, when ScreenWatermarkSwitch is
        /// set, first queries which of all current attendees it would apply to. Unchecking stops
        /// it. Either way the popup closes.
        /// </summary>
        private void WaterMarkCbx_Click(object sender, RoutedEventArgs e)
        {
            if (this.WaterMarkCbx.IsChecked == true)
            {
                //开水印前查询参会人
                if (GlobalMeetingInfo.Meeting.ScreenWatermarkSwitch == true)
                {
                    var attendees = GlobalMeetingInfo.Meeting.Attendees;
                    List<Object> users = new List<Object>();
                    foreach (var item in attendees)
                    {
                        // Each attendee is sent as an object holding its accountId as a string.
                        users.Add(new { accountId = item.accountId.ToString() });
                    }
                    CommandController.SendCommand(new CommandArgs { command = "QUERY_SCREEN_WATERMARK_EFFECTIVE_USER", data = users });
                }
                else
                {
                    CommandController.SendCommand(new CommandArgs { command = "SWITCH_SCREEN_WATERMARK_STATUS", data = new { status = "start" } }, true);
                }
            }
            else
            {
                CommandController.SendCommand(new CommandArgs { command = "SWITCH_SCREEN_WATERMARK_STATUS", data = new { status = "stop" } }, true);
            }
            this.WaterMarkPop.IsOpen = false;
        }

        /// <summary>
        /// Checking starts the waiting room. Unchecking closes it directly, admitting nobody, when
        /// no one is waiting; otherwise a dialog lets the host decide. The result arrives in
        /// MessageEvents_OnRspCloseWaitingRoom.
        /// </summary>
        private void WaitingRoomCbx_Click(object sender, RoutedEventArgs e)
        {
            if (this.WaitingRoomCbx.IsChecked == true)
            {
                CommandController.SendCommand(new CommandArgs { command = "START_WAITING_ROOM" }, true);
            }
            else
            {
                if (MembersWidget.GetInstance().WaitInfos.Count > 0)
                {
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        CloseWaitingRoomDialog dialog = new CloseWaitingRoomDialog();
                        dialog.Owner = MainWindow.Instance();
                        dialog.Init(CloseWaitingRoomDialogType.CLOSE_NOT_REMOVE);
                        dialog.WindowStartupLocation = MainWindow.Instance().IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
                        dialog.ShowDialog();
                    });
                }
                else
                {
                    CommandController.SendCommand(new CommandArgs
                    {
                        command = "CLOSE_WAITING_ROOM",
                        data = new
                        {
                            isAllAddmit = 0
                        }
                    }, true);

                }
            }
            this.WaterMarkPop.IsOpen = false;
        }




        /// <summary>
        /// Checking opens the modal lock dialog; unchecking sends LOCK off. The icon follows later
        /// through MessageEvents_OnNotifyLockEvent.
        /// </summary>
        private void LockMeeting_Click(object sender, RoutedEventArgs e)
        {
            if (this.LockMeetingCbx.IsChecked == true)
            {
                LockMeetingDialog dialog = new LockMeetingDialog();
                dialog.Owner = MainWindow.Instance();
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
                CommandController.SendCommand(new CommandArgs { command = "LOCK", data = new { status = "off" } }, true);
            }
            this.WaterMarkPop.IsOpen = false;
        }
        /// <summary>
        /// Lowers the badge when a counted person leaves the waiting room. Ids not in
        /// waitingRoomTipsAid, or any leave while the badge is hidden, leave the count unchanged.
        /// </summary>
        private void OnNtyAttendeeLeaveWaitingRoom(object? sender, WaitLeaveEventArgs e)
        {
            Dispatcher.InvokeAsync((() =>
            {
                if ((BorderWaitingRoomCount.Visibility == Visibility.Visible) && (true == waitingRoomTipsAid.Contains(e.targetAccountId)))
                {
                    _waitingRoomCount--;
                    waitingRoomTipsAid.Remove(e.targetAccountId);
                    // For example, with two counted joins the badge shows 2, and after one leave
                    // it shows 1. Reaching 0 clears the id list.
                    if (_waitingRoomCount == 0)
                    {
                        waitingRoomTipsAid.Clear();
                    }

                    UpdateWaitingRoomCount();
                }
            }));
        }

        /// <summary>
        /// Counts a waiting-room join on the badge, only when the members list is not showing its
        /// waiting tab (index 1), the waiting room is on, and the account is not already in the
        /// waiting list.
        /// </summary>
        private void OnNtyAttendeeJoinWaitingRoom(object? sender, WaitJoinEventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (!MembersWidget.GetInstance().IsVisible || MembersWidget.GetInstance().ListTabControl.SelectedIndex != 1)
                {

                     if (GlobalMeetingInfo.Meeting.WaitingRoom == true)
                     {
                            MembersModel? item = MembersWidget.GetInstance().WaitInfos.FirstOrDefault(a => a.AccountId == (e.accountId ?? ""));
                            if (null == item)
                            {
                                _waitingRoomCount++;
                                // The id is kept so a later leave can lower the count only for
                                // people counted here.
                                waitingRoomTipsAid.Add(e.accountId);
                                UpdateWaitingRoomCount();
                                WaitingRoomAttendeeJoinTips.GetInstance().Update(true);
                            }
                     }

                }

            });
        }

        /// <summary>
        /// Resets the badge and the id list, for example once the host has looked at the waiting
        /// list.
        /// </summary>
        public void ClearWaitingRoomCount()
        {
            _waitingRoomCount = 0;
            waitingRoomTipsAid.Clear();
            UpdateWaitingRoomCount();
        }

        /// <summary>
        /// Shows counts up to 99 as numbers and anything higher as "99+". A count of 0 hides the
        /// badge, and the same number is passed on to the waiting-room bubble.
        /// </summary>
        private void UpdateWaitingRoomCount()
        {
            WaitingRoomCount.Text = (_waitingRoomCount <= 99) ? (_waitingRoomCount.ToString() ?? "") : "99+";
            BorderWaitingRoomCount.Visibility = _waitingRoomCount == 0 ? Visibility.Collapsed : Visibility.Visible;

            MessageEvents.UpdateWaitingRoomBubbleCount(_waitingRoomCount);
        }

        /// <summary>
        /// Sets the badge to a given count; the id list is cleared only when that count is 0.
        /// </summary>
        public void UpdateClearWaitingRoomCount(int waitingRoomCount)
        {
            _waitingRoomCount = waitingRoomCount;
            UpdateWaitingRoomCount();

            if (_waitingRoomCount == 0)
            {
                waitingRoomTipsAid.Clear();
            }
        }

        /// <summary>
        /// Returns the badge count, or 0 while the badge is hidden.
        /// </summary>
        public int GerWaitingRoomCount()
        {
            if (BorderWaitingRoomCount.Visibility==Visibility.Visible)
            {
                return _waitingRoomCount;
            }

            return 0;
        }

        /// <summary>
        /// Restarts audio measuring after a mic switch or clock change. If the mic is open, a new
        /// window starts from now and any raised audio error is cleared.
        /// </summary>
        public void ReSetAudioTimer()
        {
            this.StopTiming(true);
            var isMicOpen = LocalStateManagement.GetInstance().IsMicOpen;
            if (isMicOpen)
            {
                _lastUnmuteTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                this.StartTiming();
                showAudioError = false;
                InternalEvents.TriggerRtcCloseByAudio(false);
            }

        }

        /// <summary>
        /// On rejoining, turns the camera and mic back on where their stored state says they were
        /// open.
        /// </summary>
        public void CheckCameraState()
        {
            if (LocalStateManagement.GetInstance().IsCameraOpen)
            {
                Log.Debug("再次入会后需要重新打开摄像头...");
                XRTCApi.StartLocalVideo();
            }

            if (LocalStateManagement.GetInstance().IsMicOpen)
            {
                Log.Debug("再次入会后需要重新打开麦克风...");
                MainWindow.Instance().MeetingRoom?.ControlAudio(true);
            }
        }

        public CaptionWindow? CaptionWindow
        {
            get
            {
                // Reads the caption window field through the control's dispatcher, so callers on
                // the caption thread or pool threads go through the UI thread. The setter writes
                // the field directly.
                return Dispatcher.Invoke<CaptionWindow?>(() =>
                {
                    return (_captionWindow);
                });
            }
            set
            {
                _captionWindow = value;
            }
        }

        /// <summary>
        /// Opens the caption settings popup, with the same 200 ms reopen guard as the other popups.
        /// </summary>
        private void ShowCaptionSettingPopup(object sender, MouseButtonEventArgs e)
        {
            Log.Info($"打开字幕选项，CaptionPop is open：{CaptionPop.IsOpen}");
            e.Handled = true;
            var nowTimestamp = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            if (nowTimestamp - _lastCaptionPopCloseTime < 200)
            {
                Log.Info($"字幕选项弹框刚刚才关闭");
                return;
            }
            CaptionPop.IsOpen = true;
        }

        private void CaptionSettingPopupClosed(object? sender, EventArgs e)
        {
            _lastCaptionPopCloseTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Written by CaptionSettingPopupClosed and read by ShowCaptionSettingPopup.
        /// </summary>
        private long _lastCaptionPopCloseTime;//上一次弹框关闭时间戳，用于解决频繁弹开关闭问题
        /// 
        /// 是否是第一次入会
        /// 
        private bool isFirstIn = true;
    }
}
