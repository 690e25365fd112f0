using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using lansaTor.Controllers;
using lansaTor.InviteModule;
using lansaTor.Models;
using lansaTor.TipsModule;
using lansaTor.Utils;
using lansaTor.WindowContent;
using lansaTor.XrtcWrapper;
using log4net;

namespace lansaTor;

/// <summary>
/// The single main window. MainContent shows Loading, WaitingRoom or MeetingRoom; the two tip
/// hosts hold the shared TopTipsDialog and WaitingRoomAttendeeJoinTips (ShareHeadBar borrows
/// them while sharing and hands them back).
/// </summary>
public partial class MainWindow : Window
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(MainWindow));
    private static readonly object LockObject = new object();
    private static MainWindow _instance;

    /// <summary>
    /// Old names of the same singleton. They do not create the window, so callers can test
    /// them for null.
    /// </summary>
    public static MainWindow instance => _instance;
    public static MainWindow MainInstance => _instance;

    public static MainWindow Instance()
    {
        if (_instance == null)
        {
            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new MainWindow();
                }
            }
        }
        return _instance;
    }

    /// <summary>
    /// 等候室准入后执行（加载、入会）
    /// </summary>
    public Action EnterRoomAct;

    /// <summary>
    /// Closing the window asks through the end-meeting dialog first when true; otherwise it
    /// leaves at once.
    /// </summary>
    public bool IsConfirmAgain { get; set; } = true;

    public bool fullScreen { get; private set; }

    public MeetingRoom MeetingRoom { get; private set; }

    private WaitingRoom _waitingRoom;
    private volatile bool _isShowWaitingRoom;
    private volatile bool _roomEntered;
    private bool _closing;
    private WindowState _stateBeforeFullScreen = WindowState.Normal;

    // 会议已进行时长：服务端返回的毫秒数及收到时的时刻
    private readonly object _meetingTimeLock = new object();
    private bool _meetingTimeKnown;
    private long _meetingTime;
    private long _meetingTimeTick;

    // 无操作后隐藏会中工具栏
    private readonly DispatcherTimer _controlBarTimer;
    private Point _lastMousePosition;

    private MainWindow()
    {
        InitializeComponent();
        Application.Current.MainWindow = this;

        TipsDialogControl.Content = TopTipsDialog.GetInstance();
        var waitingRoomTips = WaitingRoomAttendeeJoinTips.GetInstance();
        // Shown by the waiting-list handler when someone is waiting.
        waitingRoomTips.Visibility = Visibility.Hidden;
        WaitingRoomAttendeeJoinTipsControl.Content = waitingRoomTips;

        _controlBarTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        _controlBarTimer.Tick += ControlBarTimer_Tick;
        PreviewMouseMove += MainWindow_PreviewMouseMove;
        Closing += MainWindow_Closing;

        InternalEvents.OnMainWindowClose += InternalEvents_OnMainWindowClose;
        EndMeetingDialog.EndMeetingOperation += EndMeetingDialog_EndMeetingOperation;
        MessageEvents.OnRspQueryMeetingTimeEvent += MessageEvents_OnRspQueryMeetingTimeEvent;
        XRTCCallbackEvents.OnEnterRoom += XRTCCallbackEvents_OnEnterRoom;
    }

    /// <summary>
    /// 第一次调用初始化XRTC；第二次调用创建会议控制器并用拉起参数进入房间
    /// </summary>
    public void InitXrtc(RpcParam rpcParam, bool enter)
    {
        if (!enter)
        {
            XRTCApi.Initialize(XRTCLogLevel.XRTCLogLevelInfo);
            return;
        }

        // 初始化会议控制器：远端音视频、说话人、退房回调写入Meeting
        _ = GlobalMeetingController.Instance;

        var date = rpcParam.fxRtcInfo?.FirstOrDefault(item => item.key == "date")?.value;
        var hostSign = rpcParam.fxRtcInfo?.FirstOrDefault(item => item.key == "host")?.value;
        var authorization = rpcParam.fxRtcInfo?.FirstOrDefault(item => item.key == "authorization")?.value;
        var signParams = new Dictionary<string, string>
        {
            {"host", hostSign},
            {"date", date},
            {"authorization", authorization}
        };
        Log.Debug("InitXrtc enterRoom sdkRtcUrl:" + rpcParam.sdkRtcUrl);
        XRTCApi.SetXrtcGatewaySignParams(XRTCCustomSignAuthType.XRTCCustomSignAuthTypeQuery, signParams);
        XRTCApi.EnterRoom(rpcParam.sdkRtcUrl, rpcParam.sdkAppId, rpcParam.accountId, rpcParam.name, authorization,
            int.Parse(rpcParam.pmi), "unknown", rpcParam.fxUrl?.ToArray());
    }

    public void LoadLoading()
    {
        _isShowWaitingRoom = false;
        MainContent.Content = new Loading();
    }

    public void LoadWaitingRoom()
    {
        _waitingRoom = new WaitingRoom();
        _isShowWaitingRoom = true;
        MainContent.Content = _waitingRoom;
    }

    /// <summary>
    /// The meeting room is built once: it and its bars subscribe static events for the life of
    /// the app. After a reconnect it is only put back into MainContent.
    /// </summary>
    public void LoadMeetingRoom()
    {
        _isShowWaitingRoom = false;
        if (MeetingRoom != null)
        {
            MainContent.Content = MeetingRoom;
            MeetingRoom.MeetingControlBar.CheckCameraState();
            return;
        }

        MeetingRoom = new MeetingRoom();
        MainContent.Content = MeetingRoom;
        MeetingRoom.InitLayout();
        MeetingRoom.MeetingControlBar.GetFeedbackStatus();
        MeetingRoom.MeetingControlBar.CheckDeviceEnable();
        // 订阅会议时长应答，用于会议限时倒计时
        CountdownEndMeetingDialog.GetInstance();
        MeetingRoom.HeadBar.StartMeetingTiming();
    }

    public bool IsShowWaitingRoom()
    {
        return _isShowWaitingRoom;
    }

    /// <summary>
    /// 重新入会：入过会则按上次参数重新进入房间，成功回调后重新加载会中界面并重连信令
    /// </summary>
    public void ReConnectMeeting()
    {
        Log.Info($"ReConnectMeeting, room entered before:{_roomEntered}");
        LoadLoading();
        if (_roomEntered)
        {
            XRTCApi.RetryEnterRoom();
        }
    }

    private void XRTCCallbackEvents_OnEnterRoom(int result)
    {
        _roomEntered = true;
        Dispatcher.InvokeAsync(LoadMeetingRoom);
    }

    /// <summary>
    /// Elapsed meeting time in ms: the last server value plus the time since it arrived; 0
    /// before the first answer.
    /// </summary>
    public long GetMeetingTime()
    {
        lock (_meetingTimeLock)
        {
            return _meetingTimeKnown ? _meetingTime + (Environment.TickCount64 - _meetingTimeTick) : 0;
        }
    }

    private void MessageEvents_OnRspQueryMeetingTimeEvent(object sender, MessageEventArgs e)
    {
        long time = (long)e.data["time"];
        bool first;
        lock (_meetingTimeLock)
        {
            first = !_meetingTimeKnown;
            _meetingTime = time;
            _meetingTimeTick = Environment.TickCount64;
            _meetingTimeKnown = true;
        }

        if (first)
        {
            // The head-bar clock may have started from 0 before the first answer.
            Dispatcher.InvokeAsync(() =>
            {
                if (MeetingRoom != null)
                {
                    MeetingRoom.HeadBar.StopTiming();
                    MeetingRoom.HeadBar.StartMeetingTiming();
                }
            });
        }
    }

    public void ActivateWindow()
    {
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }
        Topmost = true;
        Activate();
        Topmost = false;
    }

    public void CloseTab(int tab)
    {
        MeetingRoom?.PinTab.CloseTab(tab);
    }

    /// <summary>
    /// 复制邀请信息到剪贴板
    /// </summary>
    public void CopyOpt()
    {
        InvitePopup.CopyOpt();
    }

    /// <summary>
    /// 全屏：无边框最大化；工具栏按全屏状态延时隐藏
    /// </summary>
    public void InvokeFullScreen(bool isFullScreen)
    {
        Dispatcher.Invoke(() =>
        {
            if (fullScreen != isFullScreen)
            {
                fullScreen = isFullScreen;
                if (isFullScreen)
                {
                    _stateBeforeFullScreen = WindowState;
                    // Maximizing from Normal with no border covers the taskbar too.
                    WindowState = WindowState.Normal;
                    WindowStyle = WindowStyle.None;
                    WindowState = WindowState.Maximized;
                }
                else
                {
                    WindowStyle = WindowStyle.SingleBorderWindow;
                    WindowState = _stateBeforeFullScreen;
                }
            }

            if (MeetingRoom != null)
            {
                MeetingRoom.HeadBar.HideDelay(isFullScreen);
                MeetingRoom.MeetingControlBar.HideDelay(isFullScreen);
            }
        });
    }

    /// <summary>
    /// 字幕窗口显示时登记为共享排除窗口（不被屏幕共享采集），隐藏时取消
    /// </summary>
    public void SetRegister(bool register)
    {
        // Also called from the caption window's own thread; its handle is read on that thread.
        var captionWindow = MeetingRoom?.MeetingControlBar.CaptionWindow;
        captionWindow?.Dispatcher.InvokeAsync(() =>
        {
            var hwnd = new WindowInteropHelper(captionWindow).Handle;
            if (register)
            {
                XRTCApi.addExcludedShareWindow(hwnd);
            }
            else
            {
                XRTCApi.removeExcludedShareWindow(hwnd);
            }
        });
    }

    /// <summary>
    /// 启动工具栏隐藏计时：无鼠标移动一段时间后隐藏会中工具栏
    /// </summary>
    public void StarControlBarTimer()
    {
        _controlBarTimer.Stop();
        _controlBarTimer.Start();
    }

    private void ControlBarTimer_Tick(object sender, EventArgs e)
    {
        if (MeetingRoom == null)
        {
            _controlBarTimer.Stop();
            return;
        }
        // Bars under the mouse stay; the next tick checks again.
        if (MeetingRoom.HeadBarContainer.IsMouseOver || MeetingRoom.ControlBarContainer.IsMouseOver)
        {
            return;
        }
        _controlBarTimer.Stop();
        MeetingRoom.HideControlBar();
    }

    private void MainWindow_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        // WPF also raises MouseMove when the element under a still mouse changes, e.g. when
        // the bars hide; only a real move shows them again.
        var position = e.GetPosition(this);
        if (position == _lastMousePosition)
        {
            return;
        }
        _lastMousePosition = position;
        if (MeetingRoom is { LayoutLoaded: true } && MainContent.Content == MeetingRoom)
        {
            MeetingRoom.ShowControlBar();
            StarControlBarTimer();
        }
    }

    /// <summary>
    /// 等候室中离开等候室，否则离开/结束会议（MeetingRoom发送OVER后关闭主窗口）
    /// </summary>
    private void EndMeetingDialog_EndMeetingOperation(object sender, EndMeetingArgs e)
    {
        if (IsShowWaitingRoom())
        {
            _waitingRoom.LeaveWaitingRoom();
        }
        else if (MeetingRoom != null)
        {
            MeetingRoom.LeaveMeetingRoom(e);
        }
        else
        {
            // Still loading: there is no meeting room to send OVER from.
            InternalEvents.TriggerMainWindowClose(ErrorCode.LeaveMeeting);
        }
    }

    private void MainWindow_Closing(object sender, CancelEventArgs e)
    {
        if (_closing)
        {
            return;
        }
        // The window stays; leaving goes through the same path as the end/leave buttons.
        e.Cancel = true;
        Dispatcher.InvokeAsync(() =>
        {
            if (IsConfirmAgain)
            {
                var endMeetingDialog = new EndMeetingDialog
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                endMeetingDialog.ShowDialog();
            }
            else
            {
                EndMeetingDialog_EndMeetingOperation(null, new EndMeetingArgs((int)EndMeetingArgs.EndType.Leave_Mt));
            }
        });
    }

    /// <summary>
    /// 关闭主窗口：退出房间，通知会前模块退出会议，退出程序。等候室中由WaitingRoom处理。
    /// </summary>
    private void InternalEvents_OnMainWindowClose(ErrorCode errorCode, bool isConfirmAgain)
    {
        Dispatcher.InvokeAsync(() =>
        {
            if (_closing || IsShowWaitingRoom())
            {
                return;
            }
            _closing = true;
            Log.Info($"InternalEvents_OnMainWindowClose, code:{errorCode.Code}, {errorCode.Description}, isConfirmAgain:{isConfirmAgain}");

            RtcMessageController.IsClosing = true;
            // The exit-room callback of our own exit must not send OVER and close again.
            GlobalMeetingInfo.IsShowingEndMeetingDialog = true;
            XRTCApi.ExitRoom();
            CommandController.SendCommandToElectronServer(new CommandArgs
            {
                command = "Notify_Quit_Meeting",
                data = new
                {
                    isWaitRoom = false,
                    reason = errorCode.Code,
                    description = errorCode.Description
                }
            });
            ((App)Application.Current).Exit();
        });
    }
}
