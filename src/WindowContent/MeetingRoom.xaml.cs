/*
 * The meeting-room view connects server messages and internal app events to local audio, camera
 * prompts, the watermark panel, meeting-extension dialogs and the video layout. The constructor
 * subscribes every handler to static event sources, and the handlers marshal their UI work onto
 * the dispatcher. The handlers share the layout state: `_videoLayoutManager` owns the layouts,
 * `_currentLayoutMode` records which one is in `LayoutGrid`, and `_lastLayoutMode` holds the mode
 * to return to after screen sharing. `InitLayout` must run before any handler that reads
 * `_videoLayoutManager.CurrentLayout`. `Layout_OnLayoutLoaded` then reveals the head and control
 * bars once the first layout has loaded.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows;
using lansaTor.Common;

using lansaTor;
using log4net;
using lansaTor.Controllers;
using lansaTor.XrtcWrapper;
using lansaTor.Common.Utils;
using lansaTor.TipsModule;
using lansaTor.Models;
using lansaTor.Layout;
using System.Windows.Media;
using lansaTor.Controlbar;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using lansaTor.Utils;
using NAudio.Wave;
using Label = System.Windows.Controls.Label;
using System.Windows.Media.Animation;

namespace lansaTor.WindowContent
{
    /// <summary>
    /// MeetingRoom.xaml 的交互逻辑
    /// </summary>
    public partial class MeetingRoom : System.Windows.Controls.UserControl
    {
        public MeetingRoom()
        {
            // Subscribes to static events before `InitializeComponent`, so these handlers only
            // touch named XAML elements such as `WaterMarkPanel` when an event actually fires.
            RegisterEvents();
            InitializeComponent();
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(MeetingRoom));
        private void RegisterEvents()
        {
            InternalEvents.AllMuteEvent += OnAllMuteEvent;
            InternalEvents.OnMainWindowExtendMeetingChanged += InternalEvents_OnMainWindowExtendMeetingChanged;
            MeetingHeadBarEvent.SwitchModelEvent += OnSwitchModelClick;
            MessageEvents.OnNotifyAskCameraSwitchEvent += AskCameraSwitch;
            MessageEvents.OnNotifyAskSoundSwitchEvent += AskSoundSwitch;
            MessageEvents.OnMeetingStartInfoEvent += OnMeetingStartInfo;
            MessageEvents.OnNtySwitchScreenWatermarkStatusEvent += OnNtySwitchScreenWatermark;
            MessageEvents.OnRspSwitchScreenWatermarkStatusEvent += OnRspSwitchScreenWatermark;
            MessageEvents.OnNotifyMeetingInfoEvent += MessageEvents_OnNotifyMeetingInfoEvent;

            InternalEvents.ShareScreenStateChanged += OnShareScreenAvailable;
            InternalEvents.FocusVideoChanged += OnFocusVideoChanged;

            InternalEvents.RtcCloseByAudio += OnRtcCloseByAudio;
            InternalEvents.ClearAttendees += OnClearAttendees;
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        private void OnAllMuteEvent()
        {
            // A mute-all notice closes the local microphone but does not show the "ask" path's
            // tips.
            ControlAudio(false);
        }

        /// <summary>
        /// Set while a host request dialog of the matching kind is on screen, so a repeated request
        /// does not stack a second dialog; these do not track device state.
        /// </summary>
        private bool _isAudioOpen = false;
        private bool _isCameraOpen = false;

        /// <summary>
        /// `isAsk` marks an open that comes from accepting a host request, which bypasses the
        /// mute-all restriction. The whole body runs synchronously on the UI thread.
        /// </summary>
        public void ControlAudio(bool isOpen, bool isAsk = false)
        {
            this.Dispatcher.Invoke(() =>
            {
                // A disabled mic status stops both opening and closing, and shows a three-second
                // tip saying no microphone is available.
                if (LocalStateManagement.GetInstance().MicStatus == LocalStateManagement.MicStatusEnum.Disable)
                {
                    Log.Debug("点击麦克风：无可用设备");
                    InternalEvents.TriggerMainWindowTopTipChanged("无可用麦克风", 3);
                    return;
                }

                if (isOpen)
                {
                    // 主持人关过麦，不允许主动打开
                    if ((GlobalMeetingInfo.IsHostOrCoHost() || GlobalMeetingInfo.Meeting.AllowSelfRelieve) || isAsk)
                    {
                        // The audio open runs only when the caller is host or co-host, the meeting
                        // allows self-unmute, or `isAsk` is set; otherwise a tip says the host has
                        // muted everyone.
                        if (CheckMicrophonePermission())
                        {
                            XRTCApi.StartLocalAudio();
                            // After the local mic starts, the system audio loopback is also
                            // started, but only when the config key `ShareAudio` holds exactly
                            // "0".
                            var shareAudio = ConfigFileUtil.GetValueByKey("ShareAudio");
                            if ("0".Equals(shareAudio))
                            {
                                XRTCApi.startSystemAudioLoopback();
                            }
                        }
                    }
                    else
                    {
                        InternalEvents.TriggerMainWindowTopTipChanged("主持人已开启全员静音，您无法自行解除静音", 3);
                    }
                }
                else
                {
                   // Closing skips the permission and host checks entirely.
                   XRTCApi.StopLocalAudio(true);
                }
            });
        }

        private bool CheckMicrophonePermission()
        {
            try
            {
                // Uses the NAudio wave-in device count as a proxy for permission. A count of zero
                // shows a tip asking the user to grant microphone access in system settings and
                // returns false.
                var microphones = WaveInEvent.DeviceCount;
                Log.Info($"当前计算机的麦克风设备数量为，{microphones}");
                if (microphones > 0)
                {
                    return true;
                }
                else
                {
                    InternalEvents.TriggerMainWindowTopTipChanged("您的应用程序没有麦克风权限，请前往系统设置中打开权限。", 3);
                }
            }
            catch (Exception ex)
            {
                // Any exception while querying devices is logged and treated as "no permission",
                // so the method returns false.
                Log.Error("Error checking microphone permission: " + ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// 处理会议延长剩余时间变化的事件。
        /// </summary>
        /// <param name="remainTime">剩余时间，以分钟为单位。</param>
        /// <param name="width">分辨率宽度。</param>
        /// <param name="height">分辨率高度。</param>
        private async void InternalEvents_OnMainWindowExtendMeetingChanged(int remainTime, int width, int height)
        {
            // Picks which extension choices to offer from `remainTime` in minutes. For example, 75
            // falls in the 60–119 band, which shows the 15, 30 and 60 options and hides 120. At
            // 15–29 only the 15-minute tip is shown, and below 15 the event is just logged.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (remainTime >= 120)
                {
                    var extendMeetingDialog = ExtendMeetingDialog.GetInstance();
                    extendMeetingDialog.minutes15_checkbox.Visibility = Visibility.Visible;
                    extendMeetingDialog.minutes30_checkbox.Visibility = Visibility.Visible;
                    extendMeetingDialog.minutes60_checkbox.Visibility = Visibility.Visible;
                    extendMeetingDialog.minutes120_checkbox.Visibility = Visibility.Visible;
                    // `ReSet` runs after the visibilities are set and before `Show`, so the dialog
                    // opens with fresh choices that match the current band.
                    extendMeetingDialog.ReSet();
                    extendMeetingDialog.Show();
                    // 会议自动结束通知-刷新
                    if (ExtendMeeting15MinutesTips.GetInstance().Visibility == Visibility.Visible)
                    {
                        ExtendMeeting15MinutesTips.GetInstance().Hide();
                    }
                }
                else if (remainTime >= 60 && remainTime < 120)
                {
                    var extendMeetingDialog = ExtendMeetingDialog.GetInstance();
                    extendMeetingDialog.minutes15_checkbox.Visibility = Visibility.Visible;
                    extendMeetingDialog.minutes30_checkbox.Visibility = Visibility.Visible;
                    extendMeetingDialog.minutes60_checkbox.Visibility = Visibility.Visible;
                    extendMeetingDialog.minutes120_checkbox.Visibility = Visibility.Collapsed;
                    extendMeetingDialog.ReSet();
                    extendMeetingDialog.Show();
                    // 会议自动结束通知-刷新
                    if (ExtendMeeting15MinutesTips.GetInstance().Visibility == Visibility.Visible)
                    {
                        ExtendMeeting15MinutesTips.GetInstance().Hide();
                    }
                }
                else if (remainTime >= 30 && remainTime < 60)
                {
                    var extendMeetingDialog = ExtendMeetingDialog.GetInstance();
                    extendMeetingDialog.minutes15_checkbox.Visibility = Visibility.Visible;
                    extendMeetingDialog.minutes30_checkbox.Visibility = Visibility.Visible;
                    extendMeetingDialog.minutes60_checkbox.Visibility = Visibility.Collapsed;
                    extendMeetingDialog.minutes120_checkbox.Visibility = Visibility.Collapsed;
                    extendMeetingDialog.ReSet();
                    extendMeetingDialog.Show();
                    // 会议自动结束通知-刷新
                    if (ExtendMeeting15MinutesTips.GetInstance().Visibility == Visibility.Visible)
                    {
                        ExtendMeeting15MinutesTips.GetInstance().Hide();
                    }
                }
                else if (remainTime >= 15 && remainTime < 30)
                {
                    // In the 15–29 band, an already open extension dialog is hidden first, so only
                    // the 15-minute tip remains visible.
                    if (ExtendMeetingDialog.GetInstance().Visibility == Visibility.Visible)
                    {
                        ExtendMeetingDialog.GetInstance().Hide();
                    }
                    ExtendMeeting15MinutesTips.GetInstance().Show();
                }
                else
                {
                    Log.Info($"extend meeting fail {remainTime}");
                }
            });
        }

        /// <summary>
        /// `e` is 0 for grid and 1 for speech. Value 2 toggles full screen on whichever layout is
        /// current and mirrors the new state on the head bar; any other value is ignored.
        /// </summary>
        private void OnSwitchModelClick(object sender, int e)
        {
            Log.Debug($"OnSwitchModelClick -- {e}");
            //分组模式0，演讲模式1
            if (e == 0)
            {
                SwitchLayout(VideoLayoutManager.LayoutMode.Grid);
            }
            if (e == 1)
            {
                SwitchLayout(VideoLayoutManager.LayoutMode.Speech);
            }
            if (e == 2)
            {
                // Reads the current layout's full-screen flag once, then writes its negation to
                // both the head bar and the layout, keeping the two in step.
                bool isFullScreen = _videoLayoutManager.CurrentLayout.FullScreen;
                HeadBar.SetFullState(!isFullScreen);
                _videoLayoutManager.CurrentLayout.FullScreen = !isFullScreen;
            }
        }

        /// <summary>
        /// Null until `InitLayout` runs; the handlers below that use `CurrentLayout` depend on it
        /// existing.
        /// </summary>
        private VideoLayoutManager _videoLayoutManager;
        private VideoLayoutManager.LayoutMode? _currentLayoutMode = null;
        /// <summary>
        /// Holds the mode that was active before a screen share, focus or clear forced speech mode,
        /// so `OnShareScreenAvailable` can restore it.
        /// </summary>
        private VideoLayoutManager.LayoutMode? _lastLayoutMode = null;

        /// <summary>
        /// Returns early with the existing layout when the requested mode is already current, so
        /// nothing is re-parented or refreshed. Passing `refresh` false leaves the `Refresh` call
        /// to the caller.
        /// </summary>
        private BaseVideoLayout SwitchLayout(VideoLayoutManager.LayoutMode mode, bool refresh = true)
        {
            if (_currentLayoutMode == mode)
            {
                return _videoLayoutManager.CurrentLayout;
            }
            if (!_currentLayoutMode.HasValue)
            {
                // The first call starts with no mode. It is given Speech here, but the requested
                // `mode` overwrites it immediately after the head bar button is updated.
                _currentLayoutMode = VideoLayoutManager.LayoutMode.Speech;
            }
            {
                UpdateLayoutButton(mode);
            }

            _currentLayoutMode = mode;
            var layout = _videoLayoutManager.SwitchLayout(_currentLayoutMode ?? VideoLayoutManager.LayoutMode.Speech);
            // Empties `LayoutGrid` first, so a layout that was already hosted there has no parent
            // by the time the parent lookup below runs.
            LayoutGrid.Children.Clear();

            var parent = VisualTreeHelper.GetParent(layout) as Panel;
            if (parent != null)
            {
                // A WPF element can have only one visual parent, so a layout still attached to
                // another panel is detached before `Add`; otherwise `Add` would throw.
                parent.Children.Remove(layout);
            }
            LayoutGrid.Children.Add(layout);
            if (refresh)
            {
                layout.Refresh();
            }
            return layout;
        }

        private void UpdateLayoutButton(VideoLayoutManager.LayoutMode layoutMode)
        {
            HeadBar.UpdateLayoutButton(layoutMode);
        }


        /// <summary>
        /// 主持人要求硬件设备开关
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void AskCameraSwitch(object sender, MessageEventArgs eventArgs)
        {
            // `askSwitchStatus` "on" means the host asks the user to turn the camera on, which
            // needs the user's consent through a dialog. Any other value is a forced close with a
            // tip.
            var askSwitchStatus = eventArgs.data["askSwitchStatus"];
            string status = askSwitchStatus;
            if ("on".Equals(status))
            {
                ShowAskDialog((int)AskType.ASK_CAMERA);
            }
            else
            {
                Dispatcher.Invoke(() => {
                    InternalEvents.TriggerSwitchLocalCamera(false);
                });
                InternalEvents.TriggerMainWindowTopTipChanged("您的摄像头已被主持人关闭", 3);
            }
        }
        
        private void AskSoundSwitch(object sender, MessageEventArgs eventArgs)
        {
            // Same scheme as the camera handler. A forced close goes through
            // `ControlAudio(false)`, so the mic-disabled check still applies.
            var askSwitchStatus = eventArgs.data["askSwitchStatus"];
            string status = askSwitchStatus;
            if ("on".Equals(status))
            {
                ShowAskDialog((int)AskType.ASK_AUDIO);
            }
            else
            {
                ControlAudio(false);
                InternalEvents.TriggerMainWindowTopTipChanged("您的麦克风已被主持人关闭", 3);
            }
        }

        private void ShowAskDialog(int type)
        {
            // `BeginInvoke` queues the dialog without blocking the message thread that delivered
            // the request.
            this.Dispatcher.BeginInvoke(() =>
            {
                // The dialog is always built and initialised, but it is shown only when no dialog
                // of the same kind is open.
                var askDialog = new AskOpenDialog();
                askDialog.Init(type);
                askDialog.Owner = MainWindow.instance;
                askDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                askDialog.ShowInTaskbar = false;
                askDialog.Topmost = true;
                if (type == (int)AskType.ASK_AUDIO)
                {
                    if (!_isAudioOpen)
                    {
                        _isAudioOpen = true;
                        // The flag is reset only when the dialog closes, so requests that arrive
                        // while it is open are dropped.
                        askDialog.Closed += (_, _) => { _isAudioOpen = false; };
                        askDialog.Show();
                    }
                 
                } else if (type == (int)AskType.ASK_CAMERA) 
                {
                    if (!_isCameraOpen)
                    {
                        _isCameraOpen = true;
                        askDialog.Closed += (_, _) => { _isCameraOpen = false; };
                        askDialog.Show();
                    }
                }
            });
        }

        /// <summary>
        /// 处理会议启动信息的方法。
        /// </summary>
        /// <param name="sender">触发事件的对象。</param>
        /// <param name="e">消息事件参数。</param>
        private void OnMeetingStartInfo(object sender, MessageEventArgs e)
        {
            // The server sends the watermark setting as an integer, and only 1 counts as enabled.
            // The panel is shown when enabled, but this handler never hides it.
            int screenMarkVal = e.data["screenWatermark"];
            GlobalMeetingInfo.Meeting.ScreenWatermark = screenMarkVal == 1;
            GlobalMeetingInfo.Meeting.IsMilefenUser = e.data["isMilefenUser"];
            if (GlobalMeetingInfo.Meeting.ScreenWatermark)
            {
                StartMainWindowWaterMark();
            }
        }

        private void StartMainWindowWaterMark()
        {
            // Asynchronous, so callers on other threads do not wait on the UI thread just to show
            // the panel.
            Dispatcher.InvokeAsync(() =>
            {
                this.WaterMarkPanel.Visibility = Visibility.Visible;
            });
        }

        private void OnRspSwitchScreenWatermark(object sender, MessageEventArgs e)
        {
            // Response to a watermark switch request. An empty result or any result other than
            // "success" changes nothing. On success, the global flag is stored as well as applied
            // to the panel.
            string switchResult = e.data["switchResult"];
            if (!string.IsNullOrEmpty(switchResult))
            {
                if ("success" == switchResult)
                {
                    string switchStatus = e.data["switchStatus"];
                    GlobalMeetingInfo.Meeting.ScreenWatermark = switchStatus == "start";
                    if (switchStatus == "start")
                    {
                        StartMainWindowWaterMark();
                    }
                    else
                    {
                        Dispatcher.InvokeAsync(() =>
                        {
                            this.WaterMarkPanel.Visibility = Visibility.Collapsed;
                        });
                    }
                }
            }
        }

        private void OnNtySwitchScreenWatermark(object sender, MessageEventArgs e)
        {
            // Broadcast notice of a watermark switch: "start" shows the panel and any other status
            // hides it. Only the panel's visibility is changed here.
            string switchStatus = e.data["switchStatus"];
            if (switchStatus == "start")
            {
                StartMainWindowWaterMark();
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    this.WaterMarkPanel.Visibility = Visibility.Collapsed;
                });
            }
        }

        /// <summary>
        /// 更新水印信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MessageEvents_OnNotifyMeetingInfoEvent(object sender, MessageEventArgs e)
        {
            // Only the host (not co-hosts) in a meeting with a waiting room sends
            // `QUERY_WAITING_ROOM`, with scene 2, each time meeting info is pushed.
            if (GlobalMeetingInfo.Meeting.WaitingRoom && GlobalMeetingInfo.IsHost())
            {
                Log.Debug("查询等候室人数");
                var dict = new Dictionary<string, object>();
                dict.Add("scene", 2);
                CommandController.SendCommand(new CommandArgs()
                {
                    command = "QUERY_WAITING_ROOM",
                    data = dict
                });
            }
            Dispatcher.InvokeAsync(() => {
              
                // The watermark text is refreshed only while the watermark is enabled, so a hidden
                // panel is not updated.
                if (GlobalMeetingInfo.Meeting.ScreenWatermark)
                {
                    this.WaterMarkPanel.UpdateWatermark();
                }
            });
        }

        private void OnShareScreenAvailable(Attendee attendee)
        {
            Dispatcher.Invoke(() =>
            {
                // The local user's own share is ignored; only remote shares move the layout.
                if (GlobalMeetingInfo.LocalAccountId != attendee.accountId)
                {
                    if (attendee.isSharing)
                    {
                        // Saves the mode before forcing speech. For example, when a remote share
                        // starts in Grid, `_lastLayoutMode` becomes Grid, Speech is switched in
                        // without refresh, and the layout receives the sharer.
                        _lastLayoutMode = _currentLayoutMode;
                        if (_currentLayoutMode != VideoLayoutManager.LayoutMode.Speech)
                        {
                            SwitchLayout(VideoLayoutManager.LayoutMode.Speech, false);
                        }
                        _videoLayoutManager.CurrentLayout.OnShareScreenAvailable(attendee);
                    }
                    else
                    {
                        // The layout is told the share ended before any switch. The saved mode is
                        // restored with a refresh only when it differs from the current mode and
                        // is not null.
                        _videoLayoutManager.CurrentLayout.OnShareScreenAvailable(attendee);
                        if (_currentLayoutMode != _lastLayoutMode)
                        {
                            if (_lastLayoutMode != null)
                            {
                                SwitchLayout(_lastLayoutMode.Value);
                            }
                        }
                    }
                }
            });
        }

        public void OnFocusVideoChanged(string accountId, bool isFocus)
        {
            Dispatcher.Invoke(() =>
            {
                if (isFocus)
                {
                    // Focusing a video saves the current mode and forces speech mode with a
                    // refresh. The focus is then set on whichever layout is current.
                    _lastLayoutMode = _currentLayoutMode;
                    if (_currentLayoutMode != VideoLayoutManager.LayoutMode.Speech)
                    {
                        SwitchLayout(VideoLayoutManager.LayoutMode.Speech, true);
                    }
                    _videoLayoutManager.CurrentLayout.SetFocusVideo(accountId, true);
                }
                else
                {
                    // Unfocus is applied only in speech mode and does not restore the saved mode.
                    if (_currentLayoutMode == VideoLayoutManager.LayoutMode.Speech)
                    {
                        _videoLayoutManager.CurrentLayout.SetFocusVideo(accountId, false);
                    }
                }
            });
        }

        private void OnRtcCloseByAudio(bool close)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // `close` true shows the audio tip banner and false collapses it.
                AudioDeletionTip.Visibility = (close ? Visibility.Visible : Visibility.Collapsed);
            });
        }

        private void OnClearAttendees()
        {
            Dispatcher.Invoke(() => {
                // Clearing attendees also records the prior mode and moves to speech before the
                // current layout is cleared. Without the switch, a grid layout would be the one
                // cleared.
                _lastLayoutMode = _currentLayoutMode;
                if (_currentLayoutMode != VideoLayoutManager.LayoutMode.Speech)
                {
                    SwitchLayout(VideoLayoutManager.LayoutMode.Speech, true);
                }
                _videoLayoutManager.CurrentLayout.Clear();
            });
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // After a display change only the grid layout is refreshed; the speech layout is left
            // as it is.
            if (_currentLayoutMode == VideoLayoutManager.LayoutMode.Grid)
            {
                if (_videoLayoutManager.CurrentLayout is VideoGridLayout videoGridLayout)
                {
                    videoGridLayout.Refresh();
                }
            }
        }

        public void InitLayout()
        {
            var mode = VideoLayoutManager.LayoutMode.Speech;
            // Creates the layout manager in speech mode from the meeting's attendee list. This
            // must happen before any handler that reads `CurrentLayout`.
            _videoLayoutManager = VideoLayoutManager.Initial(mode, GlobalMeetingInfo.Meeting.Attendees);
            // No refresh here: the load handler is subscribed first and `Refresh` is called
            // afterwards, so the loaded event is not raised before anyone listens.
            var layout = SwitchLayout(mode, false);

            layout.OnLayoutLoaded += Layout_OnLayoutLoaded;
            layout.Refresh();
        }

        private void Layout_OnLayoutLoaded(BaseVideoLayout layout)
        {
            // One-shot: marks the room ready, shows the bars, starts the main window's control-bar
            // timer, then unsubscribes, so later loads of this layout do not repeat this.
            LayoutLoaded = true;
            ShowControlBar();
            MainWindow.instance.StarControlBarTimer();
            Log.Debug("布局" + layout.GetType().Name + "加载完成，取消订阅Layout_OnLayoutLoaded事件");
            layout.OnLayoutLoaded -= Layout_OnLayoutLoaded;
        }

        /// <summary>
        /// Public flag that stays false until the initial layout reports it has loaded.
        /// </summary>
        public bool LayoutLoaded = false;

        public void LeaveMeetingRoom(EndMeetingArgs e)
        {
            ErrorCode failed = null;
            Log.Debug("InternalEvents_OnMainWindowClose========0000");
            // End_Mt sends reason "1" to end the meeting for everyone; any other state sends reason
            // "2" to leave only.
            if (e._state == (int)EndMeetingArgs.EndType.End_Mt)
            {
                failed = ErrorCode.EndMeeting;
                CommandController.SendCommand(new CommandArgs()
                {
                    command = "OVER",
                    data = new
                    {
                        reason = "1",
                        error_info = failed.Description
                    }
                });
            }
            else
            {
                failed = ErrorCode.LeaveMeeting;
                // The error code chosen for the branch supplies both the command's `error_info`
                // and the argument later passed to `TriggerMainWindowClose`.
                CommandController.SendCommand(new CommandArgs()
                {
                    command = "OVER",
                    data = new
                    {
                        reason = "2",
                        error_info = failed.Description
                    }
                });
            }
            // The main window close is triggered right after the `OVER` command is sent, with the
            // same error code.
            InternalEvents.TriggerMainWindowClose(failed);
        }

        public void ShowControlBar()
        {
            // The head bar's visibility serves as the state for both containers. Calls made while
            // they are already visible do nothing, so they neither restart the fade nor reschedule
            // page-button hiding.
            if (this.HeadBarContainer.Visibility != Visibility.Visible)
            {
                // One 100 ms fade-in from 0 to 1 opacity is shared by both containers, so they
                // appear together.
                var showAnimation = new DoubleAnimation
                {
                    From = 0,
                    To = 1,
                    Duration = TimeSpan.FromMilliseconds(100),
                };

                this.HeadBarContainer.BeginAnimation(OpacityProperty, showAnimation);
                this.HeadBarContainer.Visibility = Visibility.Visible;
                this.ControlBarContainer.BeginAnimation(OpacityProperty, showAnimation);
                this.ControlBarContainer.Visibility = Visibility.Visible;
                // The layout may not exist yet, hence the null-conditional; otherwise its page
                // buttons are scheduled to hide after a delay.
                _videoLayoutManager.CurrentLayout?.DelayHidePageBtn();
            }
        }

        public void HideControlBar()
        {
            // Mirror of `ShowControlBar`: runs only when the head bar is not already collapsed,
            // and uses a longer 300 ms animation from opacity 1 to 0.
            if (this.HeadBarContainer.Visibility != Visibility.Collapsed)
            {
                var closeAnimation = new DoubleAnimation
                {
                    From = 1,
                    To = 0,
                    Duration = TimeSpan.FromMilliseconds(300), // 动画时长
                };
                this.HeadBarContainer.Visibility = Visibility.Collapsed;
                this.HeadBarContainer.BeginAnimation(OpacityProperty, closeAnimation);
                this.ControlBarContainer.Visibility = Visibility.Collapsed;
                this.ControlBarContainer.BeginAnimation(OpacityProperty, closeAnimation);

                // Passes true to the layout's delayed page-button hide, unlike the show path,
                // which calls it with no argument.
                _videoLayoutManager.CurrentLayout?.DelayHidePageBtn(true);
            }
        }
    }
}
