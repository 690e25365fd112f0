/*
 * Shows one meeting participant's video, either a camera feed or a shared screen, inside a Windows
 * Forms control. The video panel sits in a stack with a grey mask, a loading panel and a strip
 * showing the name, role and audio state. The constructor holds a one-slot semaphore until every
 * tracked child control has a window handle, and the deferred setup and queued start requests then
 * run. Render binds an attendee, subscribes to application and XRTC callback events, fills in the
 * label strip and starts local or remote rendering. That rendering passes through the WPF
 * dispatcher, a shared queued render pool and BeginInvoke, and it takes the attendee's render
 * semaphore first. Which layer is visible depends only on the SetChildIndex order, where index 0
 * is in front. Free stops rendering, removes the handlers and disposes the control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using lansaTor.Controllers;
using lansaTor.Models;
using lansaTor.ModifiedProperties;
using lansaTor.Properties;
using lansaTor.Utils;
using System.Runtime.InteropServices;
using System.Threading;
using UIElement = System.Windows.UIElement;
using lansaTor.XrtcWrapper;
using Application = System.Windows.Application;
using System.Diagnostics;
using Control = System.Windows.Forms.Control;
using Timer = System.Windows.Forms.Timer;
using UserControl = System.Windows.Forms.UserControl;

namespace lansaTor.VideoRender.WinformUC
{
    public class VideoRenderUC : UserControl
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(VideoRenderUC));
        /// <summary>
        /// One pool is shared by every instance. InvokeAtRenderThread queues each remote-view start
        /// here, and each queued item first runs OccupyRender.
        /// </summary>
        private static readonly QueuedActionPool StartRenderThreadPool = new QueuedActionPool("StartRenderThreadPool");
        private static readonly Padding margin = new Padding(2);
        /// <summary>
        /// Background for a muted or not-yet-started video. It is the same value the designer code
        /// gives the mask, loading and render panels.
        /// </summary>
        private static readonly Color Gray = Color.FromArgb(31, 31, 31);
        private static readonly Color White = Color.FromArgb(255, 255, 255);
        /// <summary>
        /// The render panel switches to this background once a first frame arrives. It is also the
        /// pause-tip background.
        /// </summary>
        private static readonly Color Black = Color.FromArgb(0, 0, 0);

        /// <summary>
        /// Width threshold in pixels for the automatic big/small stream switch in
        /// VideoRenderUC_Resize. For example, resizing a remote tile from 700 to 500 changes Big to
        /// Small, and resizing it back to 640 or wider changes it to Big again.
        /// </summary>
        private const int BigStreamVideoWidth = 640;
        /// <summary>
        /// Volatile because thread-pool work items and SDK callbacks read it as well as the UI
        /// thread.
        /// </summary>
        private volatile Attendee _attendee;

        /// <summary>
        /// Base avatar diameter in 96-DPI pixels. UpdateRoundIconPosition multiplies it by the DPI
        /// scale, and SetIconHeight replaces it.
        /// </summary>
        private int _btnUserIconWidth = 48;
        private int _btnUserIconFontSize = 18;  // 调整文字大小，使其能够完整显示   
        /// <summary>
        /// Count 1, maximum 1. The constructor takes the only slot, and ItemOnHandleCreated gives
        /// it back once every tracked handle exists. Until then,
        /// InternalEventsOnUserVideoStateChanged work items block here.
        /// </summary>
        private readonly System.Threading.Semaphore _itemReady = new System.Threading.Semaphore(1, 1);
        /// <summary>
        /// Bit i is set when _controls[i] has received its handle. With the ten tracked controls
        /// the complete value is 0x3FF.
        /// </summary>
        private uint _initFlags = 0;
        /// <summary>
        /// When false, the first remote frame reapplies _currentVideoStreamType through
        /// SetRemoteUserStreamType. When true, only VideoRenderUC_Resize changes the stream.
        /// </summary>
        private bool _autoResolution; // 根据窗口大小自动选择大小流
        /// <summary>
        /// Stream type last requested for this tile. StartRemoteView sets it, and StopRemoteView,
        /// VideoRenderUC_Resize and SetRemoteUserStreamType read it.
        /// </summary>
        private XRTCVideoStreamType _currentVideoStreamType;
        /// <summary>
        /// A control's position in this list is its bit in _initFlags, so the order matters and the
        /// list must stay under 32 entries for the shifts.
        /// </summary>
        private readonly List<Control> _controls;
        /// <summary>
        /// Both hover flags must be false before the menu button is hidden. This keeps the button
        /// visible while the pointer moves from the tile onto the button.
        /// </summary>
        private bool _mBtnMenuMouseEnter = false;
        private bool _mRenderUcMouseEnter = false;

        private TransparentPanel userLabelPanel;
        private TransparentPanel panelUserRole;
        private PictureBox imgSharing;
        private PictureBox imgUserRole;
        private PictureBox imgAudioState;
        private Label lblUserName;
        private Label tips;
        private CircleButton btn_menu;
        internal TransparentPanel videoRenderPanel;
        private RoundLabel btnUserIcon;
        private Panel defaultMaskPanel;
        private Panel loadingVideoPanel;
        private Panel loadingImage;
        private IContainer components = null;

        /// <summary>
        /// For LocalVideo tiles, every read fetches the local attendee from the meeting again and
        /// stores it. Other types return whatever Render stored.
        /// </summary>
        public Attendee Attendee
        {
            get
            {
                if (RenderType == VideoType.LocalVideo)
                    Attendee = GlobalMeetingInfo.meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);

                return _attendee;
            }
            private set => _attendee = value;
        }

        /// <summary>
        /// 修改窗口的属性
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="nIndex"></param>
        /// <param name="wndproc"></param>
        /// <returns></returns>
        [DllImport("user32.dll ", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int wndproc);
        /// <summary>
        /// 获取窗口的属性
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        [DllImport("user32.dll ", EntryPoint = "GetWindowLong")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        /// <summary>
        /// GWL_STYLE and WS_DISABLED are the Win32 style index and style bit that DisableTips uses.
        /// </summary>
        public const int GWL_STYLE = (-16);

        public const int WS_DISABLED = 0x8000000;

        /// <summary>
        /// Set only by Init. It chooses between the shared-screen path (sub stream, pause tips) and
        /// the camera path throughout the class.
        /// </summary>
        public VideoType RenderType { get; private set; }

        /// <summary>
        /// True only when the list exists and every tracked control reports a handle.
        /// InvokeAfterHandleCreated uses it to run at once or to defer.
        /// </summary>
        private bool IsAllHandleCreated
        {
            get { return _controls?.All(control=>control.IsHandleCreated) == true; }
        }
        public VideoRenderUC()
        {
            // The semaphore starts at 1, so this call never blocks. It drops the count to 0 until
            // ItemOnHandleCreated sees the last handle.
            _itemReady.WaitOne();
            InitializeComponent();
            videoRenderPanel.Visible = true;
            // The order here fixes each control's bit. The control itself is included, so its own
            // handle is counted too.
            _controls = new List<Control>()
            {
                this, userLabelPanel, panelUserRole, imgUserRole, imgAudioState,lblUserName, videoRenderPanel, defaultMaskPanel, loadingImage,loadingVideoPanel
            };

            _controls.ForEach(item =>
            {
                item.HandleCreated += ItemOnHandleCreated;
            });

            /* 鼠标单击事件 */
            MouseClick += OnMouseClick;
            // Double-click only writes a log entry.
            MouseDoubleClick += OnMouseDoubleClick;
            Disposed += ItemDisposed;
            // Logs when the render panel's native window goes away, because a destroyed handle can
            // no longer receive video.
            videoRenderPanel.HandleDestroyed += VideoRenderPanelOnHandleDestroyed;
        }

        private void VideoRenderPanelOnHandleDestroyed(object sender, EventArgs e)
        {
            Log.Debug(Attendee?.accountId == GlobalMeetingInfo.LocalAccountId ? $"本地用户{Attendee?.accountId}窗口句柄已经被销毁，无法再用于渲染视频":$"远程用户{Attendee?.accountId}窗口句柄已经被销毁，无法再用于渲染视频");
        }

        private void ItemDisposed(object sender, EventArgs e)
        {
            Log.Debug($"窗口{Handle}已经销毁完毕");
        }

        /// <summary>
        /// Runs once per tracked control's HandleCreated. The handler for the last missing handle
        /// completes the control's setup.
        /// </summary>
        private void ItemOnHandleCreated(object sender, EventArgs e)
        {
            // The sender's list index selects the bit. A sender not in the list would give -1.
            int index = _controls.IndexOf(sender as Control);
            Log.Debug($"控件{(sender as Control)?.Name}句柄创建完成，值：{(sender as Control)?.Handle}");
            // A second HandleCreated for the same control returns here, so the count does not
            // advance and the ready semaphore is released only once.
            if ((_initFlags & ((uint) 1 << index)) != 0)
                return;
            _initFlags |= (uint) 1 << index;
            // This is true when all bits are set. With 10 controls, _initFlags is 1023, and 1023 +
            // 1 equals 1 << 10.
            if (_initFlags + 1 == 1 << _controls.Count)
            {
                // Lets InternalEventsOnUserVideoStateChanged work items that are waiting on the
                // semaphore continue.
                _itemReady.Release(1);
                Log.Debug($"所有句柄创建完成，主窗口{Handle}，{Attendee.ToJson()}");
                // Everything from here on needs the child handles, so hover, resize and DPI
                // handlers are attached only after the control is complete.
                btn_menu.Visible = false;
                imgSharing.Visible = false;
                ToolTip sharingInfo = new ToolTip();
                sharingInfo.SetToolTip(imgSharing,"共享中");
                
                btn_menu.MouseEnter += btn_menu_MouseEnter;
                btn_menu.MouseLeave += btn_menu_MouseLeave;
                btn_menu.MouseUp += btn_menu_MouseUp;

                // Reading tips.Handle inside DisableTips creates that label's handle even though
                // tips is not tracked.
                DisableTips();
                MouseEnter += VideoRenderUC_MouseEnter;
                MouseLeave += VideoRenderUC_MouseLeave;
                MouseMove += VideoRenderUC_MouseMove;
                Resize += VideoRenderUC_Resize;
                DpiChangedAfterParent += VideoRenderUC_DpiChanged;
                // Runs every start request that InvokeAfterHandleCreated deferred while handles
                // were missing.
                OnAllHandleCreated?.Invoke();
            }
        }

        private void VideoRenderUC_DpiChanged(object? sender, EventArgs e)
        {
            // Scale relative to 96 DPI. For example, 144 DPI gives 1.5.
            double scale = DeviceDpi / 96f;
            Log.Debug($"VideoRenderUC_DpiChanged,newDpi:{DeviceDpi},scale:{scale}");
            UpdateRoundIconPosition(scale);
            UpdateUserLabelPanel(scale);
        }
        /// <summary>
        /// Resizes the label strip for the scale and pins it to the bottom edge. At scale 1.5 the
        /// icons become 24 px, the role badge and strip become 30 px, the strip sits at y = Height
        /// - 30, and the name font is 19.5 px.
        /// </summary>
        private void UpdateUserLabelPanel(double scale)
        {
            Log.Debug($"需要更新UserLabelPanel的位置，窗口高度：{Height}，panel高度：{userLabelPanel.Height}，panel宽度：{userLabelPanel.Width}，panel位置：{userLabelPanel.Location.X} - {userLabelPanel.Location.Y}");
            imgAudioState.Size = new Size((int) (16 * scale), (int) (16 * scale));
            imgSharing.Size = new Size((int) (16 * scale), (int) (16 * scale));
            panelUserRole.Size = new Size((int) (20 * scale), (int) (20 * scale));
            imgUserRole.Size = new Size((int) (16 * scale),(int)(16*scale));
            userLabelPanel.Height =(int) (20 * scale);
            
            userLabelPanel.Location = new Point(0,  Height - (int) (20 * scale));
            lblUserName.Font = new Font("Microsoft YaHei", (float) (scale*13), FontStyle.Regular, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Runs when the SDK reports a first frame from a remote user. Only the tile bound to that
        /// user reacts.
        /// </summary>
        private void XRTCCallbackEventsOnOnFirstVideoFrame(string userid, XRTCVideoStreamType streamType, int width,
            int height)
        {
            if (Attendee != null && Attendee.accountId.Equals(userid))
            {
                // Shared-screen tiles accept only sub-stream frames, and camera tiles accept only
                // non-sub frames, so one user's two streams don't affect each other's tile.
                if ((RenderType == VideoType.ShareScreen && streamType == XRTCVideoStreamType.XRTCVideoStreamTypeSub) ||
                    (RenderType != VideoType.ShareScreen && streamType != XRTCVideoStreamType.XRTCVideoStreamTypeSub))
                {
                    Log.Debug($"远程视频流可用，用户{Attendee.ToJson()}，视频类型{streamType}");
                    InvokeIfRequired(new MethodInvoker(() =>
                    {
                        if (!_autoResolution)
                        {
                            SetRemoteUserStreamType();
                        }

                        // After these moves the label strip is in front, then the menu button,
                        // then the video panel above the mask and loading panels, whatever order
                        // the controls had before.
                        Controls.SetChildIndex(loadingVideoPanel, 3);
                        Controls.SetChildIndex(defaultMaskPanel, 2);
                        Controls.SetChildIndex(videoRenderPanel, 1);
                        videoRenderPanel.BackColor = Black;
                        Controls.SetChildIndex(btn_menu, 0);
                        Controls.SetChildIndex(userLabelPanel, 0);
                    }));
                }
            }
        }

        /// <summary>
        /// Runs when the SDK sends the first local frame. Only the local user's camera tile reacts,
        /// and sub-stream frames are ignored.
        /// </summary>
        private void XRTCCallbackEventsOnOnSendFirstLocalVideoFrame(XRTCVideoStreamType streamType)
        {
            if (Attendee.accountId == GlobalMeetingInfo.LocalAccountId &&
                streamType != XRTCVideoStreamType.XRTCVideoStreamTypeSub)
            {
                Log.Debug($"本地视频流可用，用户{Attendee.ToJson()}，视频类型{streamType}");
                InvokeIfRequired(new MethodInvoker(() =>
                {
                    // Only the big local stream triggers the local view update here.
                    if (streamType == XRTCVideoStreamType.XRTCVideoStreamTypeBig)
                    {
                        // Attaches the render panel's handle to the local preview before raising
                        // the video layer above the mask.
                        UpdateLocalView(videoRenderPanel.Handle);
                        Controls.SetChildIndex(loadingVideoPanel, 3);
                        Controls.SetChildIndex(defaultMaskPanel, 2);
                        Controls.SetChildIndex(videoRenderPanel, 1);
                        videoRenderPanel.BackColor = Black;
                        Controls.SetChildIndex(btn_menu, 0);
                        Controls.SetChildIndex(userLabelPanel, 0);
                    }
                }));
            }
        }

        /// <summary>
        /// A right click forces a full invalidate and synchronous repaint.
        /// </summary>
        private void OnMouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                Invalidate();
                Refresh();
            }
        }

        private void OnMouseDoubleClick(object sender, MouseEventArgs e)
        {
            Log.Debug($"OnMouseDoubleClick");
        }

        /// <summary>
        /// Logs visibility changes for the render panel only. Other senders are ignored.
        /// </summary>
        private void ItemOnVisibleChanged(object sender, EventArgs e)
        {
            if ((sender as Control) is { } c && c == videoRenderPanel)
                Log.Debug($"视频控件渲染是否可见：{c.Visible}，窗口句柄{c.Handle}");
        }

        /// <summary>
        /// Applies only to remote users. It stops the stream of the type recorded in
        /// _currentVideoStreamType and clears the attendee's render semaphore.
        /// </summary>
        private void StopRemoteView()
        {
            if (Attendee.accountId != GlobalMeetingInfo.LocalAccountId)
            {
                try 
                {
                    Log.Debug($"停止拉取远程视频,参会人：{Attendee.name}，视频类型：{_currentVideoStreamType}");
                    // Dispatcher.Invoke runs synchronously on the WPF UI thread. Any exception
                    // from the stop or release is caught below and logged as a warning.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        XRTCApi.stopRemoteView(Attendee.accountId.ToString(), _currentVideoStreamType);
                        ReleaseRender();
                    });
                }
                catch (Exception)
                {
                    Log.Warn($"未开始渲染即调用了释放，参会人：{Attendee?.name},视频类型：{_currentVideoStreamType}");
                }
            }
        }

        /// <summary>
        /// Raised once, when the last tracked handle is created. InvokeAfterHandleCreated adds
        /// handlers here while the control is not yet complete.
        /// </summary>
        public event Action OnAllHandleCreated;

        /// <summary>
        /// Call this before Render, because Render branches on RenderType. Reading
        /// videoRenderPanel.Handle for the log creates that panel's handle if it does not exist
        /// yet.
        /// </summary>
        public void Init(VideoType videoType = VideoType.Normal, bool autoResolution = true)
        {
            Log.Debug($"初始化item类型{videoType},视频窗口句柄{videoRenderPanel.Handle}");
            RenderType = videoType;
            _autoResolution = autoResolution;
        }


        /// <summary>
        /// After a local render error, the same panel handle is attached to the local preview
        /// again.
        /// </summary>
        private void XRTCCallbackEventsOnLocalVideoRenderError()
        {
            Log.Info($"重新渲染本地视频，摄像头状态{Attendee?.openCamera}");
            UpdateLocalView(videoRenderPanel.Handle);
        }

        private void InternalEvents_UserNameChanged(string accountId, string name)
        {
            if (Attendee != null && accountId == Attendee.accountId)
            {
                SetUserName(name);
            }
        }

        /// <summary>
        /// Sends the pause tip back to index 4 and hides it, so the shared screen shows again.
        /// </summary>
        private void RemoteScreenCaptureResumed(string userId)
        {
            InvokeIfRequired(new MethodInvoker(() =>
            {
                Controls.SetChildIndex(tips, 4);
                tips.Visible = false;
            }),tips);
        }
        /// <summary>
        /// Shows the pause tip over the shared screen. The tip is sized to the render panel in
        /// VideoRenderUC_Resize.
        /// </summary>
        private void RemoteScreenCapturePaused(string userId)
        {
            InvokeIfRequired(new MethodInvoker(() =>
            {
                // Names longer than 12 characters are cut. For example, a 15-character name shows
                // its first 12 characters followed by "...".
                tips.Text = "\"" + (Attendee?.name.Length>12 ? Attendee.name.Substring(0,12)+"..." :Attendee?.name) + "\"已暂停共享";
                Controls.SetChildIndex(tips, 1);
                tips.Visible = true;
            }),tips);
        }

        /// <summary>
        /// Closing the camera shows the mask and releases the local render slot. Opening it only
        /// removes the mask here.
        /// </summary>
        private void InternalEventsOnSwitchLocalCamera(bool open)
        {
            SetVideoMuteState(!open);
            if (!open)
            {
                StopLocalView();
            }
        }
        /// <summary>
        /// Queues ReleaseRender on the WPF dispatcher and returns without waiting for it. It does
        /// not detach the preview handle.
        /// </summary>
        private void StopLocalView()
        {
            try
            {
                Application.Current.Dispatcher.InvokeAsync(() => { ReleaseRender(); });
            }
            catch (SemaphoreFullException)
            {
                Log.Warn($"未开始渲染即调用了释放，窗口句柄{videoRenderPanel.Handle},参会人：{Attendee.name},视频类型：{_currentVideoStreamType}");
            }
            
        }

        /// <summary>
        /// Both this handler and the role handler lock the bound Attendee instance while they
        /// update the strip.
        /// </summary>
        private void InternalEventsOnUserAudioStateChanged(Attendee obj)
        {
            if (Equals(Attendee, obj))
            {
                Log.Debug($"参会人音频状态发生变更，参会人{Attendee.ToJson()}");
                lock (Attendee)
                {
                    SetAudioMuteState(Attendee.soundForbid);
                }
            }
        }

        /// <summary>
        /// Binds an attendee to this tile, subscribes to the events the tile type needs, updates
        /// the strip and starts rendering. Init must have set RenderType first.
        /// </summary>
        internal void Render(Attendee attendee)
        {
            Log.Debug($"Render 开始加载参会人:{attendee.name}，窗口句柄{videoRenderPanel.Handle}");
            Attendee = attendee;

            // Removing each handler before adding it keeps exactly one subscription when Render is
            // called again for the same tile.
            InternalEvents.UserAudioStateChanged -= InternalEventsOnUserAudioStateChanged;
            InternalEvents.UserRoleChanged -= InternalEventsOnUserRoleChanged;
            InternalEvents.UserNameChanged -= InternalEvents_UserNameChanged;
            InternalEvents.UserAudioStateChanged += InternalEventsOnUserAudioStateChanged;
            InternalEvents.UserRoleChanged += InternalEventsOnUserRoleChanged;
            InternalEvents.UserNameChanged += InternalEvents_UserNameChanged;
            // Shared-screen tile: it never shows the camera mask, always shows the sharing icon
            // and pulls the sub stream.
            if (RenderType == VideoType.ShareScreen)
            {
                XRTCCallbackEvents.OnRemoteScreenCapturePaused -= RemoteScreenCapturePaused;
                XRTCCallbackEvents.OnRemoteScreenCapturePaused += RemoteScreenCapturePaused;
                XRTCCallbackEvents.OnRemoteScreenCaptureResumed -= RemoteScreenCaptureResumed;
                XRTCCallbackEvents.OnRemoteScreenCaptureResumed += RemoteScreenCaptureResumed;
                XRTCCallbackEvents.OnFirstVideoFrame -= XRTCCallbackEventsOnOnFirstVideoFrame;
                XRTCCallbackEvents.OnFirstVideoFrame += XRTCCallbackEventsOnOnFirstVideoFrame;
                imgSharing.Visible = true;
                SetUserRole(Attendee.role);
                SetAudioMuteState(Attendee.soundForbid);
                SetVideoMuteState(false);
                SetUserName(Attendee.name);
                // If the share is already paused when the tile opens, the pause tip is shown at
                // once rather than waiting for the callback.
                if (attendee.isSharing && attendee.isSharingPause)
                {
                    RemoteScreenCapturePaused("");
                }
               
                InvokeIfRequired(new MethodInvoker(() =>
                {
                    StartRemoteView(Attendee.accountId, XRTCVideoStreamType.XRTCVideoStreamTypeSub);
                }));
                Log.Debug("共享窗口渲染调用完成");
            }
            else
            {
                // Camera tile: local users get camera-switch and local-frame callbacks, and remote
                // users get video-state and remote-frame callbacks.
                InternalEvents.ShareScreenStateChanged -= OnShareScreenAvailable;
                InternalEvents.ShareScreenStateChanged += OnShareScreenAvailable;
                if (Attendee.accountId == GlobalMeetingInfo.LocalAccountId)
                {
                    InternalEvents.SwitchLocalCamera -= InternalEventsOnSwitchLocalCamera;
                    InternalEvents.SwitchLocalCamera += InternalEventsOnSwitchLocalCamera;
                    XRTCCallbackEvents.OnLocalVideoStartError -= XRTCCallbackEventsOnOnLocalVideoStartError;
                    XRTCCallbackEvents.OnLocalVideoStartError += XRTCCallbackEventsOnOnLocalVideoStartError;
                    XRTCCallbackEvents.OnLocalVideoRenderError -= XRTCCallbackEventsOnLocalVideoRenderError;
                    XRTCCallbackEvents.OnLocalVideoRenderError += XRTCCallbackEventsOnLocalVideoRenderError;
                    XRTCCallbackEvents.OnSendFirstLocalVideoFrame -= XRTCCallbackEventsOnOnSendFirstLocalVideoFrame;
                    XRTCCallbackEvents.OnSendFirstLocalVideoFrame += XRTCCallbackEventsOnOnSendFirstLocalVideoFrame;
                }
                else
                {
                    InternalEvents.UserVideoStateChanged -= InternalEventsOnUserVideoStateChanged;
                    InternalEvents.UserVideoStateChanged += InternalEventsOnUserVideoStateChanged;
                    XRTCCallbackEvents.OnFirstVideoFrame -= XRTCCallbackEventsOnOnFirstVideoFrame;
                    XRTCCallbackEvents.OnFirstVideoFrame += XRTCCallbackEventsOnOnFirstVideoFrame;
                }
                imgSharing.Visible = Attendee.isSharing;
                SetUserRole(Attendee.role);
                SetAudioMuteState(Attendee.soundForbid);
                SetVideoMuteState(!Attendee.openCamera);
                SetUserName(Attendee.name);
                // The remaining start-up runs on the control's UI thread, or is posted there by
                // InvokeIfRequired.
                InvokeIfRequired(() =>
                {
                    if (Attendee.accountId == GlobalMeetingInfo.LocalAccountId)
                    {
                        // Clearing IsFirstLoad limits this automatic camera open to the first
                        // local tile rendered with camera permission. The open happens only when
                        // the meeting does not forbid the camera.
                        if (CameraAndMicrophonePermissionChecker.IsCameraPermissionGranted() &&
                            GlobalMeetingInfo.meeting.IsFirstLoad)
                        {
                            GlobalMeetingInfo.meeting.IsFirstLoad = false;
                            if (!GlobalMeetingInfo.meeting.CameraForbid)
                            {
                                InternalEvents.TriggerSwitchLocalCamera(!GlobalMeetingInfo.meeting.CameraForbid);
                            }
                        }

                        // If the local camera is already on, the preview is attached immediately
                        // and the video panel is raised. Otherwise the SwitchLocalCamera and
                        // first-frame events handle it later.
                        if (Attendee.openCamera)
                        {
                            UpdateLocalView(videoRenderPanel.Handle);
                            Controls.SetChildIndex(loadingVideoPanel, 3);
                            Controls.SetChildIndex(defaultMaskPanel, 2);
                            Controls.SetChildIndex(videoRenderPanel, 1);
                            videoRenderPanel.BackColor = Black;
                            Controls.SetChildIndex(btn_menu, 0);
                            Controls.SetChildIndex(userLabelPanel, 0);
                        }
                    }
                    else
                    {
                        if (Attendee.openCamera)
                        {
                            // Remote camera streams start with the stream type already recorded,
                            // which SetStreamType may have set.
                            StartRemoteView(Attendee.accountId.ToString(), _currentVideoStreamType);
                        }
                    }
                });
                Log.Debug("视频窗口渲染调用完成");
            }
        }

        /// <summary>
        /// Sharing changes are broadcast for every attendee, so the icon is updated only when the
        /// changed attendee is this tile's user.
        /// </summary>
        private void OnShareScreenAvailable(Attendee obj)
        {
            InvokeIfRequired(new MethodInvoker(() =>
            {
                Log.Debug($"共享状态发生变更：{obj.isSharing}");
                if (obj.accountId == Attendee.accountId)
                    imgSharing.Visible = obj.isSharing;
            }));
        }

        public override void Refresh()
        {
            base.Refresh();
        }

        /// <summary>
        /// Handles camera on/off for the bound attendee on a thread-pool thread, so that waiting on
        /// _itemReady does not block the caller.
        /// </summary>
        private void InternalEventsOnUserVideoStateChanged(Attendee obj)
        {
            if (Equals(Attendee, obj))
            {
                ThreadPool.QueueUserWorkItem(s=>
                {
                    if (IsDisposed)
                    {
                        return;
                    }
                    Log.Info($"InternalEventsOnUserVideoStateChanged111");
                    // Blocks until every tracked handle exists, then holds the slot only while the
                    // UI work is queued. Because this runs off the UI thread, InvokeIfRequired
                    // posts the work and returns, so the release can happen before that work runs.
                    _itemReady.WaitOne();
                    Log.Info($"InternalEventsOnUserVideoStateChanged222");
                    InvokeIfRequired(new MethodInvoker(() =>
                    {
                        if (Attendee == null)
                            return;
                        Log.Info($"参会人视频状态发生变更，{Attendee.ToJson()},视频状态:{Attendee.openCamera}");
                        SetVideoMuteState(!Attendee.openCamera);
                        // A local tile only reattaches the preview when the camera opens. A remote
                        // tile starts or stops its pull to match openCamera.
                        if (Attendee.accountId == GlobalMeetingInfo.LocalAccountId)
                        {
                            if (Attendee.openCamera)
                            {
                                UpdateLocalView(videoRenderPanel.Handle);
                            }
                        }
                        else
                        {
                            if (Attendee.openCamera)
                            {
                                StartRemoteView(Attendee.accountId.ToString(), _currentVideoStreamType);
                            }
                            else
                            {
                                StopRemoteView();
                            }
                        }
                    }));
                    _itemReady.Release();
                });
            }
        }

        /// <summary>
        /// When the local camera fails to start, the camera is switched off for the whole
        /// application, the mask is shown and a message appears in the main window's top tip.
        /// </summary>
        private void XRTCCallbackEventsOnOnLocalVideoStartError(XRTCLiteAVError errorcode, string errmsg)
        {
            Log.Warn($"开启本地视频出现错误，错误码:{errorcode}，错误内容：{errmsg}");
            InternalEvents.TriggerSwitchLocalCamera(false);
            SetVideoMuteState(true);
            InternalEvents.TriggerMainWindowTopTipChanged("打开摄像头失败，请检查您的摄像头当前是否可用", 3, 0);
           
        }

        /// <summary>
        /// 释放渲染视频对象
        /// </summary>
        internal void Free()
        {
            // Stops and detaches rendering according to tile type, removes every subscription
            // Render may have added, and disposes the control.
            Log.Debug($"释放渲染参会人窗口,是否是本地视频：{Equals(Attendee?.accountId, GlobalMeetingInfo.LocalAccountId)}，视频流类型：{RenderType}");
            if (RenderType != VideoType.ShareScreen)
            {
                // Without an attendee, a camera tile returns here, so the unsubscriptions and
                // Dispose below do not run.
                if (Attendee == null)
                    return;
                if (Equals(Attendee.accountId, GlobalMeetingInfo.LocalAccountId))
                {
                    Log.Debug($"停止渲染本地参会人视频流,窗口句柄{videoRenderPanel.Handle},参会人：{Attendee.ToJson()}");
                    SetVideoMuteState(true);
                    // Passing a zero handle detaches the local preview, and UpdateLocalView then
                    // clears the render semaphore.
                    UpdateLocalView(IntPtr.Zero);
                }
                else
                {
                    Log.Debug($"停止拉取远程参会人视频流，窗口句柄{videoRenderPanel.Handle},参会人：{Attendee.ToJson()}");
                    SetVideoMuteState(true);
                    StopRemoteView();
                }
            }
            else
            {
                if (Attendee != null)
                {
                    StopRemoteView();
                }
            }

            // Removing a handler that was never added does nothing, so the same list works for
            // every tile type.
            InternalEvents.UserAudioStateChanged -= InternalEventsOnUserAudioStateChanged;
            InternalEvents.UserRoleChanged -= InternalEventsOnUserRoleChanged;
            InternalEvents.UserNameChanged -= InternalEvents_UserNameChanged;

            XRTCCallbackEvents.OnFirstVideoFrame -= XRTCCallbackEventsOnOnFirstVideoFrame;
            InternalEvents.UserVideoStateChanged -= InternalEventsOnUserVideoStateChanged;

            InternalEvents.SwitchLocalCamera -= InternalEventsOnSwitchLocalCamera;

            InternalEvents.ShareScreenStateChanged -= OnShareScreenAvailable;
            XRTCCallbackEvents.OnRemoteScreenCapturePaused -= RemoteScreenCapturePaused;
            XRTCCallbackEvents.OnRemoteScreenCaptureResumed -= RemoteScreenCaptureResumed;
            XRTCCallbackEvents.OnSendFirstLocalVideoFrame -= XRTCCallbackEventsOnOnSendFirstLocalVideoFrame;
            XRTCCallbackEvents.OnLocalVideoStartError -= XRTCCallbackEventsOnOnLocalVideoStartError;
            XRTCCallbackEvents.OnLocalVideoRenderError -= XRTCCallbackEventsOnLocalVideoRenderError;

            _controls.ForEach(item =>
            {
                item.HandleCreated -= ItemOnHandleCreated;
            });

            MouseClick -= OnMouseClick;
            MouseDoubleClick -= OnMouseDoubleClick;
            Log.Debug("释放渲染参会人窗口end");
            // Dispose comes last, after every external event source has dropped its reference to
            // this control.
            Dispose();
        }

        private void InternalEventsOnUserRoleChanged(Attendee obj)
        {
            if (Equals(Attendee, obj))
            {
                Log.Debug($"参会人角色发生变更，参会人{Attendee.ToJson()}");
                lock (Attendee)
                {
                    SetUserRole(Attendee.role);
                }
            }
        }

        /// <summary>
        /// Shows the name now if this control has a handle. Otherwise it waits for HandleCreated,
        /// and each deferred call adds its own handler.
        /// </summary>
        private void SetUserName(string name)
        {
            Log.Debug($"展示参会人姓名："+ name);
            if (IsHandleCreated)
            {
                InvokeIfRequired(new MethodInvoker(() =>
                {
                    UpdateUserName(name);
                }));
            }
            else
            {
                Log.Debug($"展示参会人姓名：" + name + "，句柄未创建");
                HandleCreated += (s, evt) =>
                {
                    InvokeIfRequired(new MethodInvoker(() =>
                    {
                        UpdateUserName(name);
                    }));
                };
            }
        }

        /// <summary>
        /// Fits the name label into the strip. Its width is the tile width minus the icons shown
        /// beside it, capped at the text's preferred width.
        /// </summary>
        private void UpdateUserName(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                Log.Debug($"更新参会人名称：{name}，角色：{Attendee.role}");
                int maxWidth = 0;
                // Attendee-role users have no role badge counted. For example, a 200 px tile with
                // a 16 px audio icon, a 20 px role badge and a 16 px sharing icon leaves a cap of
                // 148 px.
                if (Attendee is { } && RoleEnumHelper.IsAttendee(Attendee.role))
                {
                    maxWidth = Width - imgAudioState.Width;
                }
                else
                {
                    maxWidth = Width - imgAudioState.Width - panelUserRole.Width;
                }

                if (Attendee.isSharing)
                {
                    maxWidth -= imgSharing.Width;
                }
                lblUserName.Text = name;
                Log.Debug($"更新参会人名称最大宽度：{maxWidth}，实际宽度：{lblUserName.PreferredWidth}");
                lblUserName.Width = lblUserName.PreferredWidth > maxWidth ? maxWidth : lblUserName.PreferredWidth;
                // The avatar circle on the mask shows the first character of the name.
                if (btnUserIcon is { })
                    btnUserIcon.Text = name.Substring(0, 1);
            }
            else
            {
                // An empty or null name clears both the label and the avatar text.
                lblUserName.Text = "";
                btnUserIcon.Text = "";
            }
        }

        private void InvokeIfRequired(MethodInvoker todo, Control control = null)
        {
            try
            {
                control ??= this;
                if (control.InvokeRequired)
                {
                    BeginInvoke(new MethodInvoker(() =>
                    {
                        if (IsDisposed)
                        {
                            if (Attendee.openCamera)
                            {
                                if (Attendee.accountId != GlobalMeetingInfo.LocalAccountId)
                                    StopRemoteView();
                                else
                                    StopLocalView();
                            }
                        }
                        else
                        {
                            try
                            {
                                todo();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"执行任务出错，", e);
                            }
                        }
                    }));
                }
                else
                {
                    if (IsDisposed)
                    {
                        if (Attendee.openCamera)
                        {
                            if (Attendee.accountId != GlobalMeetingInfo.LocalAccountId)
                                StopRemoteView();
                            else
                                StopLocalView();
                        }

                        return;
                    }
                    todo();
                }
            }
            catch (Exception e)
            {
                Log.Error($"执行任务出错，", e);
            }
        }

        /// <summary>
        /// Attaches the local preview to the given handle, synchronously on the WPF dispatcher. A
        /// zero handle detaches it and also clears the attendee's render semaphore.
        /// </summary>
        private void UpdateLocalView(nint intPtr)
        {
            try
            {
                Log.Debug($"渲染本地视频,参会人：{Attendee.name}，视频类型：{_currentVideoStreamType},句柄：{intPtr}");
                Application.Current.Dispatcher.Invoke(() =>
                {
                    XRTCApi.UpdateLocalView(intPtr);
                    if (intPtr == System.IntPtr.Zero)
                    {
                        ReleaseRender();
                    }
                });
            }
            catch (Exception)
            {
                Log.Warn($"未开始渲染即调用了释放，参会人：{Attendee?.name},视频类型：{_currentVideoStreamType}");
            }
        }

        /// <summary>
        /// Shows the role badge: one colour for host and co-host, another for attendee and
        /// interpreter, and hidden for any other role. When the badge is visible the name is laid
        /// out again, because its width depends on the badge.
        /// </summary>
        private void SetUserRole(int role)
        {
            Log.Debug($"展示参会人角色：{Attendee?.name}，role：{role}");
            if (imgUserRole.IsHandleCreated)
            {
                InvokeIfRequired(new MethodInvoker(() =>
                {
                    Log.Debug($"展示参会人角色111：{Attendee?.name}，role：{role}");
                    Color roleBK = panelUserRole.BackColor;
                    bool visible;
                    switch (role)
                    {
                        case (int) ModifiedProperties.RoleEnum.UR_HOST:
                        case (int) ModifiedProperties.RoleEnum.UR_CoHost:
                            roleBK = Color.FromArgb(0xff, 0xff, 0x77, 0x0);
                            visible = true;
                            break;
                        case (int) ModifiedProperties.RoleEnum.UR_ATTENDEE:
                        case (int) ModifiedProperties.RoleEnum.UR_InterPreter:
                            roleBK = Color.FromArgb(0xff, 0x13, 0xc2, 0x5f);
                            visible = true;
                            break;
                        default:
                            visible = false;
                            break;
                    }

                    panelUserRole.BackColor = roleBK;
                    panelUserRole.Visible = visible;
                    if (visible)
                    {
                        SetUserName(Attendee?.name);
                    }
                }));
            }
            else
            {
                // Until imgUserRole has a handle, the badge update is deferred to that control's
                // HandleCreated with the same role switch.
                imgUserRole.HandleCreated += (s, evt) =>
                {
                    Log.Debug($"展示参会人角色：{Attendee?.name}，role：{role}，等到句柄创建成功");
                    InvokeIfRequired(new MethodInvoker(() =>
                    {
                        Log.Debug($"展示参会人角色222：{Attendee?.name}，role：{role}");
                        Color roleBK = panelUserRole.BackColor;
                        bool visible;
                        switch (role)
                        {
                            case (int) ModifiedProperties.RoleEnum.UR_HOST:
                            case (int) ModifiedProperties.RoleEnum.UR_CoHost:
                                roleBK = Color.FromArgb(0xff, 0xff, 0x77, 0x0);
                                visible = true;
                                break;
                            case (int) ModifiedProperties.RoleEnum.UR_ATTENDEE:
                            case (int) ModifiedProperties.RoleEnum.UR_InterPreter:
                                roleBK = Color.FromArgb(0xff, 0x13, 0xc2, 0x5f);
                                visible = true;
                                break;
                            default:
                                visible = false;
                                break;
                        }

                        panelUserRole.BackColor = roleBK;
                        panelUserRole.Visible = visible;
                        Log.Debug($"展示参会人角色333：{Attendee?.name}，role：{role}");
                        if (visible)
                        {
                            SetUserName(Attendee?.name);
                        }
                    }));
                };
            }
        }

        /// <summary>
        /// Chooses the muted or unmuted microphone image. It is deferred to the image's
        /// HandleCreated when that handle does not exist yet.
        /// </summary>
        private void SetAudioMuteState(bool muteState)
        {
            if (imgAudioState.IsHandleCreated)
            {
                InvokeIfRequired(() => { imgAudioState.Image = muteState ? Resources.audiodis : Resources.audio; });
            }
            else
            {
                Log.Debug($"展示参会人静音状态：{muteState}，句柄未创建");
                imgAudioState.HandleCreated += (s, evt) =>
                {
                    InvokeIfRequired(() => { imgAudioState.Image = muteState ? Resources.audiodis : Resources.audio; });
                };
            }
        }

        /// <summary>
        /// Reorders the layers for the camera state. It does nothing until this control has a
        /// handle, unlike the name, role and audio setters, which defer.
        /// </summary>
        private void SetVideoMuteState(bool muteState)
        {
            Log.Debug($"SetVideoMuteState：视频状态:{Attendee.openCamera}，{Attendee.ToJson()},");
            if (IsHandleCreated)
            {
                InvokeIfRequired(new MethodInvoker(() =>
                {
                    //显示视频遮罩
                    if (muteState)
                    {
                        // Muted: the mask ends up in front of the loading panel, which is in front
                        // of the video panel, and the panel background turns grey.
                        Controls.SetChildIndex(videoRenderPanel, 3);
                        Controls.SetChildIndex(loadingVideoPanel, 2);
                        Controls.SetChildIndex(defaultMaskPanel, 1);
                        videoRenderPanel.BackColor = Gray;
                    }
                    else
                    {
                        // Unmuted remote: the loading panel goes in front of the video and mask
                        // until the first frame callback raises the video. Unmuted local tiles are
                        // not reordered here.
                        if (Attendee.accountId != GlobalMeetingInfo.LocalAccountId)
                        {
                            Controls.SetChildIndex(defaultMaskPanel, 3);
                            Controls.SetChildIndex(videoRenderPanel, 2);
                            Controls.SetChildIndex(loadingVideoPanel, 1);
                        }
                    }

                    // Shared-screen tiles never bring the menu button forward. The label strip is
                    // always brought to the very front last.
                    if (RenderType != VideoType.ShareScreen)
                    {
                        Controls.SetChildIndex(btn_menu, 0);
                    }

                    Controls.SetChildIndex(userLabelPanel, 0);
                }));
            }
        }

        /// <summary>
        /// Starts pulling a remote stream into the render panel. It waits for all handles, queues
        /// on the shared render pool, takes the attendee's render slot, then calls the SDK on the
        /// panel's UI thread with the panel handle.
        /// </summary>
        private void StartRemoteView(string userId, XRTCVideoStreamType streamType)
        {
            // Recorded before anything is queued, so StopRemoteView and VideoRenderUC_Resize see
            // the new type even before the pull starts.
            _currentVideoStreamType = streamType;
            InvokeAfterHandleCreated(videoRenderPanel, new MethodInvoker(() =>
            {
                InvokeAtRenderThread(() =>
                {
                    InvokeIfRequired(new MethodInvoker(() =>
                    {
                        videoRenderPanel.BeginInvoke((MethodInvoker) delegate
                        {
                            Log.Debug($"拉取远程视频，参会人：{Attendee.name}，句柄：{videoRenderPanel.Handle},视频类型：{streamType}");
                            XRTCApi.startRemoteView(userId, streamType, videoRenderPanel.Handle);
                            // A sub stream opened while the remote share is paused shows the pause
                            // tip straight away.
                            if ((streamType == XRTCVideoStreamType.XRTCVideoStreamTypeSub) && LocalStateManagement.GetInstance().RemoteSharingScreenStatus == LocalStateManagement.SharingScreenStatusEnum.Paused)
                            {
                                RemoteScreenCapturePaused(Attendee.accountId??"");
                            }
                        });
                    }));
                });
            }));
        }

        /// <summary>
        /// Every instance shares the same pool. Each queued action first runs OccupyRender(100,
        /// force), which waits up to 100 ms for the attendee's slot and then frees it forcibly
        /// before retrying.
        /// </summary>
        private void InvokeAtRenderThread(Action action)
        {
            StartRenderThreadPool.QueueWorkItem(() =>
            {
                OccupyRender(100, true);
                action();
            }, true);
        }

        /// <summary>
        /// Readiness is judged by all tracked controls, not only the one passed in. When they are
        /// ready the work is posted through the WPF dispatcher and then BeginInvoke. Otherwise it
        /// is attached to OnAllHandleCreated.
        /// </summary>
        private void InvokeAfterHandleCreated(Control control, MethodInvoker todo)
        {
            Log.Debug($"InvokeAfterHandleCreated，" + control.Name);
            if (IsAllHandleCreated)
            {
                Log.Debug($"句柄已创建:{control.Name} {control.IsHandleCreated}");
                Application.Current.Dispatcher.InvokeAsync(() => { BeginInvoke(todo);});
                
            }
            else
            {
                Log.Debug($"句柄未创建:{control.Name} {control.IsHandleCreated}");
                OnAllHandleCreated += () =>
                {
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        BeginInvoke(todo);
                    });
                };
            }
        }

        #region 视频窗口事件

        /// <summary>
        /// Entering the tile shows the menu button only when IsShowMenu allows it for this viewer
        /// and user.
        /// </summary>
        private void VideoRenderUC_MouseEnter(object sender, EventArgs e)
        {
            Log.Debug($"VideoRenderUC_MouseEnter");
            _mRenderUcMouseEnter = true;
            btn_menu.Visible = IsShowMenu();
        }

        /// <summary>
        /// Decides whether the local user may open this tile's menu, based on both users' roles and
        /// the meeting chat range.
        /// </summary>
        private bool IsShowMenu()
        {
            Attendee localAttendee = GlobalMeetingInfo.meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
            if (localAttendee == null || Attendee == null)
                return false;

            // Account ids containing "h323" never get a menu.
            if (Attendee.accountId.Contains("h323"))
           {
             Log.Debug($"当前窗口是h.323用户，{Attendee.ToJson()}");
             return false;
           }  
            // 窗口左上方选项框，角色-参会人且localAttendeeid!=Attendeeid——false
            var roleMe = localAttendee.role;
            // A viewer who is not an attendee-role user, or a viewer looking at their own tile,
            // always gets the menu.
            if (!RoleEnumHelper.IsAttendee(roleMe) ||
                GlobalMeetingInfo.LocalAccountId == Attendee.accountId)
                return true;

            // 聊天范围为host可聊，本人是参会人——false
            if (GlobalMeetingInfo.meeting.ChatRange == (int) MeetingOption.HOSTONLYCHAT_RANGE)
                return false;
            // For an attendee-role viewer, the menu shows when the tile user is not attendee-role,
            // or when chat is in neither of the two listed ranges. Two attendee-role users under
            // HOSTTOATTENDEE_CHAT_RANGE get false.
            return !RoleEnumHelper.IsAttendee(Attendee.role) ||
                   (GlobalMeetingInfo.meeting.ChatRange != (int) MeetingOption.HOSTTOATTENDEE_CHAT_RANGE && GlobalMeetingInfo.meeting.ChatRange !=
                       (int) MeetingOption.ATTENDEEWITHHOST_CHAT_RANGE);
        }


        /// <summary>
        /// The button hides only when the pointer is not on the button either.
        /// </summary>
        private void VideoRenderUC_MouseLeave(object sender, EventArgs e)
        {
            Log.Debug($"VideoRenderUC_MouseLeave");
            _mRenderUcMouseEnter = false;
            if (!_mBtnMenuMouseEnter)
            {
                btn_menu.Visible = false;
            }
        }

        private void btn_menu_MouseEnter(object sender, EventArgs e)
        {
            _mBtnMenuMouseEnter = true;
            btn_menu.Visible = IsShowMenu();
            // Brings the button to the front so it stays above the video and label layers while
            // hovered.
            Controls.SetChildIndex(btn_menu, 0);
        }

        private void btn_menu_MouseLeave(object sender, EventArgs e)
        {
            _mBtnMenuMouseEnter = false;
            if (!_mRenderUcMouseEnter)
            {
                btn_menu.Visible = false;
            }
        }

        /// <summary>
        /// Raised on a mouse-up over the menu button, with that button's sender and arguments
        /// passed through.
        /// </summary>
        internal event EventHandler OnMenuButtonMouseUp;

        /// <summary>
        /// Lays out the avatar, label strip, loading image and pause tip again for the new size.
        /// For remote camera tiles with automatic resolution, it also switches between big and
        /// small streams at BigStreamVideoWidth.
        /// </summary>
        private void VideoRenderUC_Resize(object sender, EventArgs e)
        {
            double scale = DeviceDpi / 96f;
            Log.Debug($"用户所在的视频窗口发生大小变更，用户{Attendee?.name},原视频大小{videoRenderPanel.Size.ToJson()}，新窗口大小：{Size.ToJson()}");
            UpdateRoundIconPosition(scale);
            UpdateUserLabelPanel(scale);
            loadingImage.Location = new Point((loadingVideoPanel.Width -loadingImage.Width) / 2, (loadingVideoPanel.Height - loadingImage.Height) / 2);
            tips.Size = new Size(videoRenderPanel.Size.Width, videoRenderPanel.Size.Height);
            SetUserName(Attendee?.name);
            if (_autoResolution)
            {
                if (RenderType != VideoType.ShareScreen && Attendee?.accountId != GlobalMeetingInfo.LocalAccountId)
                {
                    bool setStreamType = false;
                    // Only a Small or Big current type can switch. A tile holding any other stream
                    // type keeps it.
                    if (_currentVideoStreamType == XRTCVideoStreamType.XRTCVideoStreamTypeSmall && Width >= BigStreamVideoWidth)
                    {
                        _currentVideoStreamType = XRTCVideoStreamType.XRTCVideoStreamTypeBig;
                        setStreamType = true;
                    }
                    else if (_currentVideoStreamType == XRTCVideoStreamType.XRTCVideoStreamTypeBig && Width<BigStreamVideoWidth)
                    {
                        _currentVideoStreamType = XRTCVideoStreamType.XRTCVideoStreamTypeSmall; 
                        setStreamType = true;
                    }

                    // The SDK is called only when the type actually changed and the remote camera
                    // is open.
                    if (Attendee != null && (setStreamType && Attendee.openCamera))
                    {
                        Log.Debug($"拉取远程视频型发生了变化，参会人：{Attendee.name}，句柄：{videoRenderPanel.Handle}，拉流类型：{_currentVideoStreamType}");
                        XRTCApi.setRemoteVideoStreamType(Attendee.accountId, _currentVideoStreamType);
                    }
                }
            }
        }

        /// <summary>
        /// Rescales the avatar circle and loading image when their width differs from the scaled
        /// base, then centres the avatar. For example, a base of 48 at scale 1.5 gives a 72 px
        /// circle with font 27, and a 730x437 tile centres it at (329, 182).
        /// </summary>
        private void UpdateRoundIconPosition(double scale)
        {
            Log.Debug($"更新圆形图标位置，缩放比例：{scale}，当前窗口高度：{Height}，圆形图标大小：{btnUserIcon.Width}");

            double loading_width = Resources.loading_video.Width*1.0 / Resources.loading_video.Height;
            int centerIconSize = 0;
            if (btnUserIcon.Width != _btnUserIconWidth * scale)
            {
                centerIconSize = (int) (_btnUserIconWidth*scale);
                btnUserIcon.FontSize = (int)(_btnUserIconFontSize*scale);
                btnUserIcon.Diameter = centerIconSize;
                loadingImage.Size = new Size(centerIconSize, centerIconSize);
            }

            btnUserIcon.Left = (Width - (centerIconSize>0 ? centerIconSize: btnUserIcon.Diameter)) / 2;
            btnUserIcon.Top = (Height - (centerIconSize>0 ? centerIconSize : btnUserIcon.Diameter)) / 2;
        }

        private void btn_menu_MouseUp(object sender, MouseEventArgs e)
        {
            OnMenuButtonMouseUp?.Invoke(sender, e);
        }

        /// <summary>
        /// Re-raises each mouse move as a WPF MouseMoveEvent on the main window, passing e.Clicks
        /// as the event's timestamp argument.
        /// </summary>
        private void VideoRenderUC_MouseMove(object sender, MouseEventArgs e)
        {
            var args = new System.Windows.Input.MouseEventArgs(System.Windows.Input.InputManager.Current.PrimaryMouseDevice, e.Clicks)
            {
                RoutedEvent = UIElement.MouseMoveEvent
            };
            MainWindow.Instance().RaiseEvent(args);
        }

        /// <summary>
        /// Creates the avatar circle if there is none: 48 px diameter, font 18, disabled. It is
        /// added to the mask panel through BeginInvoke, so it appears after Load returns.
        /// </summary>
        private void VideoRenderUC_Load(object sender, EventArgs e)
        {
            if (btnUserIcon is null)
            {
                this.btnUserIcon = new RoundLabel();
                this.btnUserIcon.Size = new System.Drawing.Size(200, 200);
                this.btnUserIcon.Location = new System.Drawing.Point(333, 187);
                this.btnUserIcon.Name = "lblUserIcon";
                this.btnUserIcon.FontSize = 18F;
                this.btnUserIcon.Diameter = 48;
                this.btnUserIcon.TabIndex = 1;
                this.btnUserIcon.Enabled = false;
                BeginInvoke((MethodInvoker) delegate { defaultMaskPanel.Controls.Add(this.btnUserIcon); });
            }
        }

        #endregion

        /// <summary>
        /// Clears the attendee's render semaphore property: the sub-stream one for shared-screen
        /// tiles, the camera one otherwise. Returns false only when no attendee is bound.
        /// </summary>
        private bool ReleaseRender()
        {
            if (Attendee is null)
                return false;

            try
            {
                if (RenderType == VideoType.ShareScreen)
                {
                    Attendee.SubVideoRenderSemaphore = null;
                }
                else
                {
                    Attendee.VideoRenderSemaphore = null;
                }
            }
            catch (Exception e)
            {
                Log.Error($"释放渲染信号量异常，" + Attendee.ToJson(), e);
            }

            return true;
        }

        /// <summary>
        /// Waits up to timeout ms for the attendee's render semaphore.
        /// </summary>
        private bool OccupyRender(int timeout, bool force = false)
        {
            if (Attendee is null)
                return false;

            if (RenderType == VideoType.ShareScreen)
            {
                // On a timeout for a shared-screen tile, the current remote view is stopped and
                // the wait retried with 1 ms, recursively, until a wait succeeds.
                if (!Attendee.SubVideoRenderSemaphore.WaitOne(timeout))
                {
                    StopRemoteView();
                    return OccupyRender(1);
                }

                return true;
            }

            if (!Attendee.VideoRenderSemaphore.WaitOne(timeout))
            {
                // For camera tiles with force set, a timed-out wait stops the local or remote view
                // and then retries with 1 ms.
                if (force)
                {
                    if (Attendee.accountId == GlobalMeetingInfo.LocalAccountId)
                    {
                        StopLocalView();
                    }
                    else
                    {
                        StopRemoteView();
                    }

                    return OccupyRender(1);
                }
            }


            return true;
        }

        /// <summary>
        /// Adds WS_DISABLED to the pause tip's native window style. A disabled window receives no
        /// mouse or keyboard input.
        /// </summary>
        private void DisableTips()
        {
            SetWindowLong(tips.Handle, GWL_STYLE, WS_DISABLED + GetWindowLong(tips.Handle, GWL_STYLE));
            tips.ForeColor = Color.White;
        }
        
        /// <summary>
        /// Sets the avatar base diameter used for both width and height. It takes effect on the
        /// next resize or DPI change.
        /// </summary>
        public void SetIconHeight(int height)
        {
            this._btnUserIconWidth = height;
        }

        /// <summary>
        /// Sets the avatar base font size. It takes effect on the next resize or DPI change.
        /// </summary>
        public void SetIconFontSize(int size)
        {
            this._btnUserIconFontSize = size;
        }

        /// <summary>
        /// Records big or small and applies it to the SDK straight away when the remote camera is
        /// open.
        /// </summary>
        public void SetStreamType(bool bigStream)
        {
            _currentVideoStreamType = bigStream ? XRTCVideoStreamType.XRTCVideoStreamTypeBig : XRTCVideoStreamType.XRTCVideoStreamTypeSmall;
            SetRemoteUserStreamType();
        }

        /// <summary>
        /// Does nothing unless an attendee is bound with openCamera true.
        /// </summary>
        private void SetRemoteUserStreamType()
        {
            if (Attendee is {openCamera:true})
            {
                Log.Debug($"11拉取远程视频型发生了变化，参会人：{Attendee.name}，句柄：{videoRenderPanel.Handle}，拉流类型：{_currentVideoStreamType}");
                XRTCApi.setRemoteVideoStreamType(Attendee.accountId, _currentVideoStreamType);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the child controls. Because of the add order, the initial z-order runs from the
        /// label strip in front, through the menu, mask, loading and render panels, to the pause
        /// tip at the back.
        /// </summary>
        private void InitializeComponent()
        {
            this.btn_menu = new CircleButton();
            this.userLabelPanel = new TransparentPanel();
            this.lblUserName = new Label();
            this.imgAudioState = new PictureBox();
            this.panelUserRole = new TransparentPanel();
            this.imgUserRole = new PictureBox();
            this.imgSharing = new PictureBox();
            this.tips = new Label();
            this.videoRenderPanel = new TransparentPanel();
            this.defaultMaskPanel = new Panel();
            this.loadingImage = new Panel();
            this.loadingVideoPanel = new Panel();
            this.userLabelPanel.SuspendLayout();
            ((ISupportInitialize)this.imgAudioState).BeginInit();
            ((ISupportInitialize)this.imgSharing).BeginInit();
            this.panelUserRole.SuspendLayout();
            ((ISupportInitialize)this.imgUserRole).BeginInit();
            this.loadingVideoPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_menu
            // 
            this.btn_menu.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btn_menu.BackColor = Color.FromArgb(30, 100, 255);
            this.btn_menu.Location = new Point(694, 8);
            this.btn_menu.Name = "btn_menu";
            this.btn_menu.Size = new Size(28, 20);
            this.btn_menu.TabIndex = 0;
            // 
            // userLabelPanel
            // 
            this.userLabelPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.userLabelPanel.AutoSize = true;
            this.userLabelPanel.BackColor = Color.FromArgb(46, 0, 0, 0);
            this.userLabelPanel.Controls.Add(this.lblUserName);
            this.userLabelPanel.Controls.Add(this.imgSharing);
            this.userLabelPanel.Controls.Add(this.imgAudioState);
            this.userLabelPanel.Controls.Add(this.panelUserRole);
            this.userLabelPanel.Padding = new Padding(0, 0, 4, 0);
            this.userLabelPanel.ForeColor = Color.White;
            this.userLabelPanel.Location = new Point(0, 413);
            this.userLabelPanel.MinimumSize = new Size(0, 20);
            this.userLabelPanel.Name = "userLabelPanel";
            this.userLabelPanel.Opacity = 255;
            this.userLabelPanel.Size = new Size(53, 20);
            this.userLabelPanel.TabIndex = 3;
            // 
            // lblUserName
            // 
            this.lblUserName.BackColor = Color.Transparent;
            this.lblUserName.Dock = DockStyle.Left;
            this.lblUserName.Font = new Font("Microsoft YaHei", 13F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblUserName.MinimumSize = new Size(0, 20);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Size = new Size(4, 20);
            this.lblUserName.AutoEllipsis = true;
            this.lblUserName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // imgAudioState
            // 
            this.imgAudioState.BackColor = Color.Transparent;
            this.imgAudioState.Dock = DockStyle.Left;
            this.imgAudioState.Image = Resources.audiodis_2x;
            this.imgAudioState.Name = "imgAudioState";
            this.imgAudioState.Size = new Size(16, 16);
            this.imgAudioState.SizeMode = PictureBoxSizeMode.Zoom;
            this.imgAudioState.TabStop = false;
            // 
            // imgSharing
            // 
            this.imgSharing.BackColor = Color.Transparent;
            this.imgSharing.Dock = DockStyle.Left;
            this.imgSharing.Image = Resources.icon_sharing;
            this.imgSharing.Name = "imgSharing";
            this.imgSharing.Size = new Size(16, 16);
            this.imgSharing.SizeMode = PictureBoxSizeMode.Zoom;
            this.imgSharing.TabStop = false;
            // 
            // panelUserRole
            // 
            this.panelUserRole.BackColor = Color.FromArgb(255, 119, 0);
            this.panelUserRole.Controls.Add(this.imgUserRole);
            this.panelUserRole.Dock = DockStyle.Left;
            this.panelUserRole.Name = "panelUserRole";
            this.panelUserRole.Opacity = 255;
            this.panelUserRole.Size = new Size(20, 20);
            // 
            // imgUserRole
            // 
            this.imgUserRole.BackColor = Color.Transparent;
            this.imgUserRole.Dock = DockStyle.Fill;
            this.imgUserRole.Image = Resources.host;
            this.imgUserRole.Margin = new Padding(4);
            this.imgUserRole.Name = "imgUserRole";
            this.imgUserRole.Size = new Size(12, 12);
            this.imgUserRole.SizeMode = PictureBoxSizeMode.CenterImage;
            this.imgUserRole.TabStop = false;
            // 
            // tips
            // 
            this.tips.ForeColor = White;
            this.tips.BackColor = Black;
            this.tips.Font = new Font("Microsoft YaHei", 12F, FontStyle.Regular, GraphicsUnit.Pixel, (byte)134);
            this.tips.Padding = new Padding(20, 8, 20, 8);
            this.tips.Name = "tips";
            this.tips.Size = new Size(730, 437);
            this.tips.TabIndex = 0;
            this.tips.TextAlign = ContentAlignment.MiddleCenter;
            this.tips.Visible = false;
            // 
            // videoRenderPanel
            // 
            this.videoRenderPanel.BackColor = Color.FromArgb(31, 31, 31);
            this.videoRenderPanel.CausesValidation = false;
            this.videoRenderPanel.Dock = DockStyle.Fill;
            this.videoRenderPanel.Location = new Point(0, 0);
            this.videoRenderPanel.Margin = new Padding(4);
            this.videoRenderPanel.Name = "videoRenderPanel";
            this.videoRenderPanel.Opacity = 255;
            this.videoRenderPanel.Size = new Size(730, 437);
            this.videoRenderPanel.TabIndex = 2;
            // 
            // defaultMaskPanel
            // 
            this.defaultMaskPanel.BackColor = Color.FromArgb(31, 31, 31);
            this.defaultMaskPanel.CausesValidation = false;
            this.defaultMaskPanel.Dock = DockStyle.Fill;
            this.defaultMaskPanel.Enabled = false;
            this.defaultMaskPanel.Location = new Point(0, 0);
            this.defaultMaskPanel.Margin = new Padding(5);
            this.defaultMaskPanel.Name = "defaultMaskPanel";
            this.defaultMaskPanel.Size = new Size(730, 437);
            this.defaultMaskPanel.TabIndex = 3;
            // 
            // loadingImage
            // 
            this.loadingImage.BackColor = Color.FromArgb(31, 31, 31);
            this.loadingImage.BackgroundImage = Resources.loading_video;
            this.loadingImage.BackgroundImageLayout = ImageLayout.Center;
            this.loadingImage.CausesValidation = false;
            this.loadingImage.Enabled = false;
            this.loadingImage.Location = new Point(150, 150);
            this.loadingImage.Margin = new Padding(5);
            this.loadingImage.Name = "loadingImage";
            this.loadingImage.Size = new Size(163, 144);
            this.loadingImage.TabIndex = 3;
            // 
            // loadingVideoPanel
            // 
            this.loadingVideoPanel.BackColor = Color.FromArgb(31, 31, 31);
            this.loadingVideoPanel.CausesValidation = false;
            this.loadingVideoPanel.Controls.Add(this.loadingImage);
            this.loadingVideoPanel.Dock = DockStyle.Fill;
            this.loadingVideoPanel.Enabled = false;
            this.loadingVideoPanel.Location = new Point(0, 0);
            this.loadingVideoPanel.Margin = new Padding(5);
            this.loadingVideoPanel.Name = "loadingVideoPanel";
            this.loadingVideoPanel.Size = new Size(730, 437);
            this.loadingVideoPanel.TabIndex = 3;
            // 
            // VideoRenderUC
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.BackColor = Color.FromArgb(31, 31, 31);
            this.Controls.Add(this.userLabelPanel);
            this.Controls.Add(this.btn_menu);
            this.Controls.Add(this.defaultMaskPanel);
            this.Controls.Add(this.loadingVideoPanel);
            this.Controls.Add(this.videoRenderPanel);
            this.Controls.Add(this.tips);
            this.Margin = new Padding(4);
            this.Name = "VideoRenderUC";
            this.Size = new Size(730, 437);
            this.Load += new EventHandler(this.VideoRenderUC_Load);
            this.userLabelPanel.ResumeLayout(false);
            this.userLabelPanel.PerformLayout();
            ((ISupportInitialize)this.imgAudioState).EndInit();
            ((ISupportInitialize)this.imgSharing).EndInit();
            this.panelUserRole.ResumeLayout(false);
            ((ISupportInitialize)this.imgUserRole).EndInit();
            this.loadingVideoPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The tile kinds Init can set. ShareScreen pulls the sub stream, and LocalVideo makes the
        /// Attendee getter read the local attendee again on every access.
        /// </summary>
        public enum VideoType
        {
            Normal,
            ShareScreen,
            LocalVideo,
        }
    }
}
