/*
 * Shows one meeting attendee as a WPF tile: the video surface `VideoRenderWpf`, a name and
 * initials avatar, role badges, a mic level meter, and sharing, focus, pause and highlight
 * overlays. The constructor hooks mouse input and the attendee-wide state events. `Render` binds
 * an attendee and adds more subscriptions, chosen by whether the tile shows a shared screen, the
 * local user or a remote user. Callbacks that may arrive off the UI thread are marshalled through
 * `Dispatcher.Invoke` or `InvokeAsync` before they touch controls. `Free` detaches every handler
 * that either path may have added and releases the video surface and the mic meter.
 */
using System;
using log4net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using lansaTor.Common;
using lansaTor.Common.Utils;
using Newtonsoft.Json;
using lansaTor.Controllers;
using lansaTor.Models;
using lansaTor.XrtcWrapper;
using System.Linq;

namespace lansaTor.VideoRender;

/// <summary>
///     Interaction logic for VideoRenderItem.xaml
/// </summary>
public partial class VideoRenderItem
{
    /// <summary>
    /// One logger shared by every tile instance.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(VideoRenderItem));

    /// <summary>
    /// Written only by `StartRemoteView`. The normal branch of `Render` passes it back in, so on
    /// the first call it still holds the enum's default value.
    /// </summary>
    private XRTCVideoStreamType _currentVideoStreamType;
    
    //处理完共享视频流之后，使用音量会闪烁，导致用户的一部分体验不是很好，所以提供这个字段用来防止音量重复刷新
    private int _targetVolumeLevel = 0;

    /// <summary>
    /// `autoResolution` defaults to true and is handed unchanged to `VideoRenderWpf.Init` once the
    /// XAML has been loaded.
    /// </summary>
    public VideoRenderItem(VideoRenderWPF.VideoType videoType, bool autoResolution = true)
    {
        RenderType = videoType;
        InitializeComponent();
            
        MouseEnter += OnMouseEnter;
        MouseLeave += OnMouseLeave;
        MouseDoubleClick += OnRenderMouseDoubleClick;
        AttendeeControlPop.Closed += AttendeeControlPopVisibleChanged;

        // Each handler is removed before it is added, so this instance holds at most one copy of
        // each. Removing a handler that is not attached does nothing. `Render` repeats this
        // pattern because it can run more than once.
        InternalEvents.UserAudioStateChanged -= InternalEventsOnUserAudioStateChanged;
        InternalEvents.UserVideoStateChanged -= InternalEventsOnUserVideoStateChanged;
        InternalEvents.UserRoleChanged -= InternalEventsOnUserRoleChanged;
        InternalEvents.UserNameChanged -= InternalEvents_UserNameChanged;

        InternalEvents.UserAudioStateChanged += InternalEventsOnUserAudioStateChanged;
        InternalEvents.UserVideoStateChanged += InternalEventsOnUserVideoStateChanged;
        InternalEvents.UserRoleChanged += InternalEventsOnUserRoleChanged;
        InternalEvents.UserNameChanged += InternalEvents_UserNameChanged;

        // The render surface is set up after the event wiring. Its `MouseDown` is then forwarded
        // through `MouseClick`.
        VideoRenderWpf.Init(videoType, autoResolution);

        // 鼠标单击实现的逻辑在ui线程，主窗口重置计时器的操作在业务线程，需要添加mouse down事件，防止触发不够及时自动收起会议控制栏
        VideoRenderWpf.MouseDown += MouseClick;
    }

    // 焦点视频状态变更
    private void OnFocusVideoChanged(string accountId, bool isFocus)
    {
        // `Invoke` blocks the raising thread until the UI update finishes. Every tile receives
        // this event: the tile whose attendee matches shows the badge, and every other tile
        // collapses its own.
        Dispatcher.Invoke(() =>
        {
            Log.Debug($"焦点视频状态变更，accountId：{accountId}，是否是焦点：{isFocus}，是否是当前参会人：{accountId == Attendee?.accountId}");
            if (accountId == Attendee?.accountId)
            {
                FocusState.Visibility = isFocus ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                FocusState.Visibility = Visibility.Collapsed;
            }
        });
    }

    /// <summary>
    /// Passed by the menu button to `MemberPop`. It reads `Attendee` directly, so it is meant for
    /// use after `Render` has bound an attendee.
    /// </summary>
    public string AccountId => Attendee.accountId;

    /// <summary>
    /// Set only by `Render`, before its null check, so a call with null leaves this null.
    /// </summary>
    public Attendee Attendee { get; private set;}

    // 视频窗口渲染类型
    public VideoRenderWPF.VideoType RenderType { get; set; }

    /// <summary>
    /// Raised by the double-click handler, with this tile as the argument.
    /// </summary>
    public event Action<VideoRenderItem> OnVideoItemDoubleClick;

    private void AttendeeControlPopVisibleChanged(object sender, EventArgs eventArgs)
    {
    }

    /// <summary>
    /// Repeated levels are skipped. If 40 arrives while 40 is stored, nothing happens. If 55 then
    /// arrives and the mic is not forbidden, the meter shows 55 and 55 is stored. While muted, the
    /// early return leaves the stored level untouched.
    /// </summary>
    private void OnLocalUserVoiceVolume(int volume)
    { 
        if (_targetVolumeLevel != volume)
        {
            // `Render` subscribes this handler only after it has checked that `Attendee` is
            // non-null and is the local user.
            if(Attendee.soundForbid)
            {
                Log.Info("收到音量回调时，麦克风已关闭");
                return;
            }
            MicVolume.Volume = volume;
            _targetVolumeLevel = volume;
        }
    }

    /// <summary>
    /// This callback fires for every remote speaker, so only the uid that matches this tile's
    /// attendee gets past the first check. After that it follows the same skip-and-mute rules as
    /// the local handler.
    /// </summary>
    private void OnRemoteUserVoiceVolume(string uid, int volume)
    {
        if (Attendee != null && uid == Attendee.accountId)
        {
            if (_targetVolumeLevel != volume)
            {
                if(Attendee.soundForbid)
                {
                    Log.Info("收到音量回调时，麦克风已关闭");
                    return;
                }
                MicVolume.Volume = volume;
                _targetVolumeLevel = volume;
            }
        }
    }

    /// <summary>
    /// While the attendee popup is open, the menu button stays visible even after the pointer
    /// leaves.
    /// </summary>
    private void OnMouseLeave(object sender, MouseEventArgs e)
    {
        if (!AttendeeControlPop.IsOpen)
        {
            BtnMenu.Visibility = Visibility.Hidden;
        }
    }

    private void OnMouseEnter(object sender, MouseEventArgs e)
    {
        // A disallowed menu is collapsed on enter, while `OnMouseLeave` only hides it.
        BtnMenu.Visibility = IsShowMenu() ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// The checks run in order. It returns false if either the local user or this tile's attendee
    /// is unknown, or if the tile's account id contains "h323". It returns true if the local user's
    /// role fails `IsAttendee` or the tile is the local user's own. After that, `ChatRange` 4 hides
    /// the menu for all tiles, and 2 or 3 hides it only when the tile's attendee also passes
    /// `IsAttendee`. Example: with `ChatRange` 2 and a tile whose role fails `IsAttendee`, the
    /// result is true.
    /// </summary>
    private bool IsShowMenu()
    {
        var currentAttendee =
            GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
        if (currentAttendee == null || Attendee == null)
        {
            return false;
        }

        if (Attendee.accountId.Contains("h323"))
        {
            Log.Debug("h323入会，不展示更多操作");
            return false;
        }

        if (!currentAttendee.role.IsAttendee()) return true;

        if (GlobalMeetingInfo.LocalAccountId == Attendee.accountId)
        {
            return true;
        }

        if (GlobalMeetingInfo.Meeting.ChatRange == 4)
        {
            return false;
        }

        bool showMenu = true;
        if (Attendee.role.IsAttendee())
        {
            if (GlobalMeetingInfo.Meeting.ChatRange == 2 ||
                GlobalMeetingInfo.Meeting.ChatRange == 3)
            {
                showMenu = false;
            }
        }
        return showMenu;
    }

    private void InternalEventsOnUserRoleChanged(Attendee obj)
    {
        // `Invoke` runs the comparison and update on the UI thread. The lock makes the role read
        // wait for any other code holding a lock on the same `Attendee` object.
        Dispatcher.Invoke(() =>
        {
            if (Equals(Attendee, obj))
            {
                Log.Debug("参会人角色发生变更，参会人" +
                          Attendee.ToJson(Formatting.None));
                lock (Attendee)
                {
                    SetUserRole(Attendee.role);
                }
            }
        });
    }

    /// <summary>
    /// Roles 2 and 3 show `SvgHost`, and roles 4 and 5 show `SvgCoHost`. In both cases the other
    /// icon is only Hidden, so the two icons swap within the same layout slot. Any other role
    /// collapses the whole `GridRole`.
    /// </summary>
    private void SetUserRole(int role)
    {
        Log.Debug($"展示参会人角色：{Attendee?.name}，role：{role}");
        switch (role)
        {
            case 2:
            case 3:
                SvgHost.Visibility = Visibility.Visible;
                SvgCoHost.Visibility = Visibility.Hidden;
                GridRole.Visibility = Visibility.Visible;
                break;
            case 4:
            case 5:
                SvgHost.Visibility = Visibility.Hidden;
                SvgCoHost.Visibility = Visibility.Visible;
                GridRole.Visibility = Visibility.Visible;
                break;
            default:
                GridRole.Visibility = Visibility.Collapsed;
                break;
        }
    }

    private void InternalEvents_UserNameChanged(string accountId, string name)
    {
        // Names for other accounts are filtered out before dispatch. `InvokeAsync` queues the UI
        // update without blocking the raising thread.
        if (Attendee != null && accountId == Attendee.accountId)
        {
            Dispatcher.InvokeAsync(() =>
            {
                SetUserName(name);
            });
        }
    }

    /// <summary>
    /// A null or empty name clears both texts. A name of two or more characters gets its avatar
    /// text from `StringUtil.GetSubStringName`. A one-character name is used as is.
    /// </summary>
    private void SetUserName(string name)
    {
        Log.Debug("展示参会人姓名：" + name);
        if (!string.IsNullOrEmpty(name))
        {
            UserName.Text = name;
            if (name.Length >= 2)
            {
                FirstName.Text = StringUtil.GetSubStringName(name);
            }
            else
            {
                FirstName.Text = name;
            }
        }
        else
        {
            UserName.Text = "";
            FirstName.Text = "";
        }
    }

    private void InternalEventsOnUserAudioStateChanged(Attendee obj)
    {
        // When this attendee is muted, the meter is disabled and an active highlight is cleared.
        // The icons are then switched inside a lock on the same `Attendee` object.
        if (Equals(Attendee, obj))
        {
            Dispatcher.InvokeAsync(() =>
            {
                MicVolume.Enable(!Attendee.soundForbid);
                if (HighLight && Attendee.soundForbid)
                {
                    HighLight = false;
                }
                lock (Attendee)
                {
                    SetAudioMuteState(Attendee.soundForbid);
                }
            });
        }
    }

    /// <summary>
    /// The icon swap uses Hidden rather than Collapsed, so the area's layout does not shift when
    /// the state toggles.
    /// </summary>
    private void SetAudioMuteState(bool muteState)
    {
        Log.Debug($"展示参会人麦克风状态：{Attendee?.name}，muteState：{muteState}");
        //关闭麦克风
        if (muteState)
        {
            SvgAudioOff.Visibility = Visibility.Visible;
            GridAudioOn.Visibility = Visibility.Hidden;
        }
        else //开启麦克风
        {
            SvgAudioOff.Visibility = Visibility.Hidden;
            GridAudioOn.Visibility = Visibility.Visible;
        }
    }

    private void InternalEventsOnUserVideoStateChanged(Attendee obj)
    {
        if (Equals(Attendee, obj))
        {
            // Share-screen tiles ignore camera changes. So does a normal tile whose renderer
            // currently reports the sub stream type.
            if (!IsNormalWindow(VideoRenderWpf.CurrentVideoStreamType))
            {
                return;
            }

            this.Dispatcher.Invoke(() =>
            {
                Log.Info(
                    $"参会人视频状态发生变更，{Attendee.ToJson(Formatting.None)},视频状态:{Attendee.openCamera}");
                SetVideoMuteState(!Attendee.openCamera);
            });
        }
    }

    /// <summary>
    /// Muted shows the default border and the initials and removes the spinner. Unmuted hides the
    /// initials and shows the spinner but leaves `BorderDefault` as it is.
    /// `XRTCCallbackEventsOnOnFirstVideoFrame` later collapses both. When the caller is already on
    /// the UI thread, `Dispatcher.Invoke` runs the delegate inline.
    /// </summary>
    private void SetVideoMuteState(bool muteState)
    {
        Dispatcher.Invoke(() =>
        {
            Log.Debug($"SetVideoMuteState：是否开启了视频:{Attendee.openCamera}，{Attendee.ToJson(Formatting.None)},");
            if (muteState)
            {
                BorderDefault.Visibility = Visibility.Visible;
                FirstNameBorder.Visibility = Visibility.Visible;
                LoadingVideo.Visibility = Visibility.Collapsed;
            }
            else
            {
                FirstNameBorder.Visibility = Visibility.Collapsed;
                LoadingVideo.Visibility = Visibility.Visible; // 此时立刻显示 loading
            }
        });
    }

    private void InternalEventsOnSwitchLocalCamera(bool open)
    {
        // An open camera means not muted, so the flag is inverted.
        SetVideoMuteState(!open);
    }

    private void OnShareScreenAvailable(Attendee obj)
    {
        // Every tile's handler receives sharing changes for any attendee. Only the matching tile
        // toggles its `SharingState` badge.
        Dispatcher.InvokeAsync(() =>
        {
            Log.Debug($"共享状态发生变更：{obj.isSharing}");
            if (obj.accountId == Attendee.accountId)
            {
                SharingState.Visibility = obj.isSharing ? Visibility.Visible : Visibility.Collapsed;
            }
        });
    }

    private void XRTCCallbackEventsOnOnFirstVideoFrame(string userid, XRTCVideoStreamType streamType, int width,
        int height)
    {
        // The frame must be for this tile's user and for the matching stream kind. The loading
        // spinner and default border are then cleared. The remote stream-type call is reached only
        // on a normal tile receiving a remote user's main stream, because the share, sub-stream
        // and local-user cases return first.
        Dispatcher.Invoke(() =>
        {
            if (Attendee != null && Attendee.accountId.Equals(userid) && IsEquals(streamType))
            {
                Log.Debug(
                    $"视频流可用，是否是本地视频：{Equals(Attendee?.accountId, GlobalMeetingInfo.LocalAccountId)}，视频类型{streamType.ToString()}，用户{Attendee.ToJson(Formatting.None)}");
                LoadingVideo.Visibility = Visibility.Collapsed;
                BorderDefault.Visibility = Visibility.Collapsed;
                if (RenderType == VideoRenderWPF.VideoType.ShareScreen ||
                    streamType == XRTCVideoStreamType.XRTCVideoStreamTypeSub)
                {
                    return;
                }

                if (Equals(Attendee?.accountId, GlobalMeetingInfo.LocalAccountId))
                {
                    return;
                }

                Log.Debug("远程视频流可用，用户" + Attendee.ToJson(Formatting.None) + "，视频类型" +
                          streamType.ToString());
                VideoRenderWpf.SetRemoteUserStreamType();
            }
        });
    }

    /// <summary>
    /// True when tile kind and stream kind agree, meaning a normal tile with a non-sub stream or a
    /// share tile with the sub stream. Example: a normal tile given `XRTCVideoStreamTypeSub` gets
    /// false.
    /// </summary>
    private bool IsEquals(XRTCVideoStreamType streamType)
    {
        return (RenderType != VideoRenderWPF.VideoType.ShareScreen &&
                streamType != XRTCVideoStreamType.XRTCVideoStreamTypeSub) ||
               (RenderType == VideoRenderWPF.VideoType.ShareScreen &&
                streamType == XRTCVideoStreamType.XRTCVideoStreamTypeSub);
    }

    //只在普通视频窗口处理此函数
    private bool IsNormalWindow(XRTCVideoStreamType streamType)
    {
        // Same test as the first half of `IsEquals`.
        return RenderType != VideoRenderWPF.VideoType.ShareScreen &&
               streamType != XRTCVideoStreamType.XRTCVideoStreamTypeSub;
    }

    //只在共享视频窗口中处理此函数
    private bool IsShareWindow(XRTCVideoStreamType streamType)
    {
        // Same test as the second half of `IsEquals`.
        return RenderType == VideoRenderWPF.VideoType.ShareScreen &&
               streamType == XRTCVideoStreamType.XRTCVideoStreamTypeSub;
    }

    
    private void RemoteScreenCapturePaused(string userId)
    {
        Dispatcher.Invoke(() =>
        {
            // Names longer than 16 characters are cut to 16 with "..." appended. A 20-character
            // name keeps its first 16. With no attendee, the lifted comparison is false and the
            // quotes enclose an empty name.
            SharePauseTips.Text = $"\"{(Attendee?.name.Length > 16 ? $"{Attendee?.name.Substring(0, 16)}..." : Attendee?.name)}\"已暂停共享";
            SharePauseBorder.Visibility = Visibility.Visible;
        });
    }

    private void RemoteScreenCaptureResumed(string userId)
    {
        Dispatcher.Invoke(() =>
        {
            // The overlay is only collapsed; its text remains until the next pause sets it.
            SharePauseBorder.Visibility = Visibility.Collapsed;
        });
    }

    //在开启本地摄像头出现错误时，关闭摄像头按钮
    private void XRTCCallbackEventsOnOnLocalVideoStartError(XRTCLiteAVError errorcode, string errmsg)
    {
        // On a camera start error, the local camera switch event is raised with false, which
        // reaches `InternalEventsOnSwitchLocalCamera` on a subscribed tile. This tile is also set
        // to the muted look directly, and a top-window tip is requested.
        Log.Warn($"开启本地视频出现错误，错误码:{errorcode}，错误内容：{errmsg}");
        InternalEvents.TriggerSwitchLocalCamera(false);
        SetVideoMuteState(true);
        
        InternalEvents.TriggerMainWindowTopTipChanged("打开摄像头失败，请检查您的摄像头当前是否可用",
            3, 0);
    }

    public void MouseClick(object sender, MouseEventArgs e)
    {
        // The render surface's mouse-down is re-raised on this tile as a left-button
        // `MouseDownEvent` with the main window as source and timestamp 0.
        var newEventArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
        {
            RoutedEvent = MouseDownEvent,
            Source = MainWindow.Instance()
        };
        RaiseEvent(newEventArgs);
    }

    private void OnRenderMouseDoubleClick(object sender, MouseEventArgs e)
    {
        // Double-clicks are only forwarded; subscribers decide what a double-click means.
        OnVideoItemDoubleClick?.Invoke(this);
    }

    public void Render(Attendee attendee)
    {
        // Stored before the dispatch and the null check, so `Attendee` always reflects the last
        // call, even a null one.
        Attendee = attendee;
        Dispatcher.Invoke(() =>
        {
            if (attendee == null)
            {
                return;
            }

            Log.Debug(
                $"使用视频窗口{Name}渲染用户{attendee.name},渲染用户{attendee.ToJson(Formatting.None)}");

            VideoRenderWpf.Render(attendee);

            // `HeaderColor` must be a string that WPF's `ColorConverter` can parse, such as
            // "#RRGGBB".
            FirstNameBorder.Background =
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(attendee.HeaderColor));
            FocusState.Visibility = Attendee.accountId == GlobalMeetingInfo.Meeting.FocusUser
                    ? Visibility.Visible : Visibility.Collapsed;
            // Share tiles also listen for pause, resume, first frame and focus. They always show
            // the sharing badge and start in the loading look until the first sub-stream frame
            // arrives.
            if (RenderType == VideoRenderWPF.VideoType.ShareScreen)
            {
                XRTCCallbackEvents.OnRemoteScreenCapturePaused -= RemoteScreenCapturePaused;
                XRTCCallbackEvents.OnRemoteScreenCapturePaused += RemoteScreenCapturePaused;
                XRTCCallbackEvents.OnRemoteScreenCaptureResumed -= RemoteScreenCaptureResumed;
                XRTCCallbackEvents.OnRemoteScreenCaptureResumed += RemoteScreenCaptureResumed;
                XRTCCallbackEvents.OnFirstVideoFrame -= XRTCCallbackEventsOnOnFirstVideoFrame;
                XRTCCallbackEvents.OnFirstVideoFrame += XRTCCallbackEventsOnOnFirstVideoFrame;
                InternalEvents.FocusVideoChanged -= OnFocusVideoChanged;
                InternalEvents.FocusVideoChanged += OnFocusVideoChanged;

                SetUserName(Attendee.name);
                SetUserRole(Attendee.role);
                SetAudioMuteState(Attendee.soundForbid);
                SetVideoMuteState(false);
                SharingState.Visibility = Visibility.Visible;
                // If the share is already paused when the tile is bound, the pause overlay is
                // shown at once instead of waiting for a pause callback.
                if (attendee.isSharing && attendee.isSharingPause)
                {
                    RemoteScreenCapturePaused("");
                }
                // Records the sub stream type. Because the pause check already ran above, a paused
                // share shows the overlay a second time here with the same text.
                StartRemoteView(Attendee.accountId, XRTCVideoStreamType.XRTCVideoStreamTypeSub);
                Log.Debug("共享窗口渲染调用完成");
            }
            else
            {
                // Normal tiles track sharing, focus and first frame for every attendee, then add
                // subscriptions for the local user or a remote user.
                InternalEvents.ShareScreenStateChanged -= OnShareScreenAvailable;
                InternalEvents.ShareScreenStateChanged += OnShareScreenAvailable;
                
                InternalEvents.FocusVideoChanged -= OnFocusVideoChanged;
                InternalEvents.FocusVideoChanged += OnFocusVideoChanged;

                XRTCCallbackEvents.OnFirstVideoFrame -= XRTCCallbackEventsOnOnFirstVideoFrame;
                XRTCCallbackEvents.OnFirstVideoFrame += XRTCCallbackEventsOnOnFirstVideoFrame;
                if (Attendee.accountId == GlobalMeetingInfo.LocalAccountId)
                {
                    Log.Debug("本地视频窗口，渲染用户" + attendee.name);
                    // Volume, camera switch and camera error handlers are attached only to the
                    // local user's tile.
                    XRTCCallbackEvents.OnLocalUserVoiceVolume -= OnLocalUserVoiceVolume;
                    XRTCCallbackEvents.OnLocalUserVoiceVolume += OnLocalUserVoiceVolume;
                    
                    InternalEvents.SwitchLocalCamera -= InternalEventsOnSwitchLocalCamera;
                    InternalEvents.SwitchLocalCamera += InternalEventsOnSwitchLocalCamera;
                    
                    XRTCCallbackEvents.OnLocalVideoStartError -= XRTCCallbackEventsOnOnLocalVideoStartError;
                    XRTCCallbackEvents.OnLocalVideoStartError += XRTCCallbackEventsOnOnLocalVideoStartError;

                    // `FirstItem` is cleared by the first local tile that auto-opens the camera,
                    // so later renders do not open it again. When the meeting forbids cameras, the
                    // flag is left set.
                    if (!GlobalMeetingInfo.Meeting.CameraForbid && GlobalMeetingInfo.FirstItem)
                    {
                        GlobalMeetingInfo.FirstItem = false;
                        Log.Debug("入会后自动开启视频");
                        InternalEvents.TriggerSwitchLocalCamera(true);
                    }
                }
                else
                {
                    Log.Debug("远端视频窗口，渲染用户" + attendee.name);
                    // Remote tiles filter volume by uid. The video state handler is also attached
                    // in the constructor, so the remove-then-add here still leaves a single copy.
                    XRTCCallbackEvents.OnRemoteUserVoiceVolume -= OnRemoteUserVoiceVolume;
                    XRTCCallbackEvents.OnRemoteUserVoiceVolume += OnRemoteUserVoiceVolume;

                    InternalEvents.UserVideoStateChanged -= InternalEventsOnUserVideoStateChanged;
                    InternalEvents.UserVideoStateChanged += InternalEventsOnUserVideoStateChanged;
                }

                SetUserName(Attendee.name);
                SetUserRole(Attendee.role);
                SetAudioMuteState(Attendee.soundForbid);
                SetVideoMuteState(!Attendee.openCamera);
                // The highlight follows the meeting's current `HighLightUserId`, which `HighLight`
                // applies on the UI thread.
                HighLight = GlobalMeetingInfo.Meeting.HighLightUserId == Attendee.accountId;

                SharingState.Visibility = Attendee.isSharing ? Visibility.Visible : Visibility.Collapsed;
                // 拉取视频流
                if (Attendee.accountId == GlobalMeetingInfo.LocalAccountId)
                {
                    // With the camera on, the local tile clears the spinner right away. It returns
                    // before `StartRemoteView` in every case.
                    if (Attendee.openCamera)
                    {
                        LoadingVideo.Visibility = Visibility.Collapsed;
                        BorderDefault.Visibility = Visibility.Collapsed;
                    }
                    return;
                }

                // A remote user with the camera off keeps the initials avatar.
                if (!Attendee.openCamera)
                {
                    return;
                }

                // Reuses the last recorded stream type, which is the enum default the first time.
                StartRemoteView(Attendee.accountId, _currentVideoStreamType);
            }
        });
    }

    /// <summary>
    /// Records the stream type. The only other action is showing the pause overlay for a sub stream
    /// whose share is paused, and `?? ""` guards a null account id.
    /// </summary>
    private void StartRemoteView(string userId, XRTCVideoStreamType streamType)
    {
        _currentVideoStreamType = streamType;
        Log.Debug($"拉取远程视频，参会人：{Attendee.name},视频类型：{streamType}");
        
        // 1. 如果类型是共享类型，不拉取视频
        // 2. 需要立刻刷新出共享暂停的窗口
        // 3. 此时只暂停了共享
        if (streamType == XRTCVideoStreamType.XRTCVideoStreamTypeSub && Attendee.isSharingPause)
        {
            RemoteScreenCapturePaused(Attendee.accountId ?? "");
            return;
        }
    }

    public void Refresh()
    {
        // Does nothing when the render surface is null.
        VideoRenderWpf?.Refresh();
    }

    /// <summary>
    /// Removes every handler the constructor or either `Render` branch may have added. Removing one
    /// that was never added does nothing. The cleanup inside the try block stops at the first
    /// exception, which is logged at Debug and swallowed. `MicVolume` ends detached from its panel
    /// and disposed.
    /// </summary>
    public void Free()
    {
        MouseEnter -= OnMouseEnter;
        MouseLeave -= OnMouseLeave;
        MouseDoubleClick -= OnRenderMouseDoubleClick;
        AttendeeControlPop.Closed -= AttendeeControlPopVisibleChanged;
        
        InternalEvents.UserAudioStateChanged -= InternalEventsOnUserAudioStateChanged;
        InternalEvents.UserVideoStateChanged -= InternalEventsOnUserVideoStateChanged;
        InternalEvents.UserRoleChanged -= InternalEventsOnUserRoleChanged;
        InternalEvents.UserNameChanged -= InternalEvents_UserNameChanged;
        InternalEvents.SwitchLocalCamera -= InternalEventsOnSwitchLocalCamera;
        InternalEvents.ShareScreenStateChanged -= OnShareScreenAvailable;
        InternalEvents.FocusVideoChanged -= OnFocusVideoChanged;
            
        XRTCCallbackEvents.OnFirstVideoFrame -= XRTCCallbackEventsOnOnFirstVideoFrame;
        XRTCCallbackEvents.OnRemoteScreenCapturePaused -= RemoteScreenCapturePaused;
        XRTCCallbackEvents.OnRemoteScreenCaptureResumed -= RemoteScreenCaptureResumed;
            
        XRTCCallbackEvents.OnLocalVideoStartError -= XRTCCallbackEventsOnOnLocalVideoStartError;
            
        XRTCCallbackEvents.OnLocalUserVoiceVolume -= OnLocalUserVoiceVolume;
        XRTCCallbackEvents.OnRemoteUserVoiceVolume -= OnRemoteUserVoiceVolume;
        try
        {
            AttendeeControlPop.Child = null;
            MemberPop = null;
            // 为了防止停止渲染时，获取activeWindow 焦点一直在更多浮层 toolTip上，设置子界面为null
            if (VideoRenderWpf != null)
            {
                VideoRenderWpf.MouseDown -= MouseClick;
                VideoRenderWpf.StopPaint();
                VideoRenderWpf.Free();
            }

            var parent = MicVolume.Parent as Panel;
            parent?.Children.Remove(MicVolume);
            MicVolume.Dispose(); // 销毁控件持有的动画资源
        }
        catch (Exception e)
        {
            Log.Debug("销毁窗口出现异常" + e.Message);
        }
    }

    /***
     * 点击更多按钮事件
     */
    private void VideoRenderItem_MenuButtonMouseUp(object sender, EventArgs e)
    {
        // The popup is opened first and then passed with the account to `MemberPop`. The update is
        // skipped when `MemberPop` is null, for example after `Free`.
        if (Attendee == null)
        {
            Log.Debug("点击窗口更多按钮时，参会人为空");
            return;
        }
        AttendeeControlPop.IsOpen = true;
        MemberPop?.Update(AccountId, AttendeeControlPop);
    }

    /// <summary>
    /// The getter reads the grid directly, so it must run on the UI thread. The setter marshals
    /// with `Invoke`, and false uses Hidden.
    /// </summary>
    public bool HighLight
    {
        get => HighLightGrid.Visibility == Visibility.Visible;
        set => Dispatcher.Invoke(() =>
        {
            HighLightGrid.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        });
    }
    
    /// <summary>
    /// Keeps the avatar square and round. For example, 48 gives a 48×48 border with a corner radius
    /// of 24 and a spinner of the same size.
    /// </summary>
    public void SetIconHeight(int height)
    {
        FirstNameBorder.Height = height;
        FirstNameBorder.Width = height;
        FirstNameBorder.CornerRadius = new CornerRadius(height * 0.5);
        LoadingVideo.Height = height;
        LoadingVideo.Width = height;
    }

    public void SetIconFontSize(int size)
    {
        // Only the initials text is resized; `UserName` keeps its size.
        FirstName.FontSize = size;
    }

    public void SetStreamType(bool bigStream)
    {
        // Forwards the big or small stream choice to the render surface and does nothing when the
        // surface is null.
        VideoRenderWpf?.SetStreamType(bigStream);
    }

    public void SetGrayBorderVisible(bool visible)
    {
        // Hidden rather than Collapsed, so toggling it does not shift the layout.
        GrayBorder.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
    }

    public void UpdateTagPosition(bool isShowControlBar)
    {
        // With the control bar shown, the tags rise 58 units, the bottom highlight edge 56, the
        // top edge drops 28, and the menu clears the top by 36. Otherwise the tags keep a 2-unit
        // margin, the menu 8, and both highlight edges 0.
        if (isShowControlBar)
        {
            GridTag.Margin = new Thickness(2, 0, 0, 58);
            BtnMenu.Margin = new Thickness(8, 36, 8, 8);
            HighLightTop.Margin = new Thickness(0, 28, 0, 0);
            HighLightBottom.Margin = new Thickness(0, 0, 0, 56);
        }
        else
        {
            GridTag.Margin = new Thickness(2);
            BtnMenu.Margin = new Thickness(8);
            HighLightTop.Margin = new Thickness(0);
            HighLightBottom.Margin = new Thickness(0);
        }
    }
}
