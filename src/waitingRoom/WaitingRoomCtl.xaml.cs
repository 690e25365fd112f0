/*
 * Waiting-room control that shows the meeting title, number and local name, and ends the waiting
 * session on an enter-room notice, a removal notice, a main-window close, or OnRemoteLogin. Every
 * exit goes through CloseRtc, which sends QUIT_WAITING_ROOM with a leaveType and closes the
 * websocket client. All exits except the enter-room one then notify the Electron side and call
 * App.Exit(false).
 */
using lansaTor.Controllers;
using lansaTor.Utils;
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;

namespace lansaTor.waitingRoom;

/// <summary>
/// WaitingRoomCtl.xaml 的交互逻辑
/// </summary>
public partial class WaitingRoomCtl : UserControl
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(WaitingRoomCtl));

    public WaitingRoomCtl()
    {
        InitializeComponent();
        Loaded += Window_Loaded;
        // All three subscriptions are to static events, and each handler queues its work with
        // Dispatcher.InvokeAsync so it runs on this control's thread.
        MessageEvents.OnNtyEnterRoomEvent += EnterMeeting;
        MessageEvents.OnNtyRemoveFromWaitingRoomEvent += RemoveFromWaitingRoom;
        InternalEvents.OnMainWindowClose += InternalEvents_OnWaitingRoomWindowClose;
        // Copied once at construction, so later changes to GlobalMeetingInfo do not update these
        // text blocks.
        MeetingTitle.Text = GlobalMeetingInfo.meeting.Title;
        MeetingNum.Text = GlobalMeetingInfo.meeting.Pmi.ToString();
        NickName.Text = GlobalMeetingInfo.LocalAttendeeName;
    }

    private void EnterMeeting(object sender, WaitRemoveEventArgs e)
    {
        Dispatcher.InvokeAsync(() =>
        {
            // A null or empty targetAccountId counts as addressed to this client, just like a
            // match with the local account.
            if (string.IsNullOrEmpty(e.targetAccountId) || e.targetAccountId == GlobalMeetingInfo.LocalAccountId)
            {
                Log.Debug("等候室入会");
                // Only the websocket side is closed, with leaveType "3"; no Electron notice or
                // App.Exit follows on this path.
                CloseRtc("3");
            }
        });
    }

    private void RemoveFromWaitingRoom(object sender, WaitRemoveEventArgs e)
    {
        Dispatcher.InvokeAsync(async () =>
        {
            // Same targeting rule: only a message with a different, non-empty target is ignored.
            if (!string.IsNullOrEmpty(e.targetAccountId) && e.targetAccountId != GlobalMeetingInfo.LocalAccountId)
            {
                return;
            }
            InternalEvents.TriggerMainWindowTopTipChanged("您已被主持人移出当前会议", 1000, 0);
            await Task.Delay(TimeSpan.FromMilliseconds(1000)); // 等待一秒，保证弹框的展示
            CloseRtc("2");
            CloseElectronRtc(ErrorCode.RemoveFromWaitingRoom);
            // 正常退出
            ((App)System.Windows.Application.Current).Exit(false);
        });
    }


    private void InternalEvents_OnWaitingRoomWindowClose(ErrorCode arg1, bool arg2)
    {
        // This resolves to the parameterless LeaveWaitingRoom overload because InvokeAsync takes
        // an Action. Both arguments are ignored, so any main-window close leaves the waiting room.
        Dispatcher.InvokeAsync(LeaveWaitingRoom);
    }

    public async void OnRemoteLogin()
    {
        // Same teardown as removal, with no target check; because this is async void, control
        // returns to the caller at the delay, before teardown runs.
        InternalEvents.TriggerMainWindowTopTipChanged("您已在其他设备登录", 1000, 0);
        await Task.Delay(TimeSpan.FromMilliseconds(1000)); // 等待一秒，保证弹框的展示
        CloseRtc("2");
        CloseElectronRtc(ErrorCode.RemoveFromWaitingRoom);
        // 正常退出
        ((App)System.Windows.Application.Current).Exit(false);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// 点击离开等候室按钮
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void LeaveWaitingRoom(object sender, MouseButtonEventArgs e)
    {
        Log.Debug("点击了离开等候室按钮");
        ShowLeaveWaitingRoomDialog(1);
    }

    /// <summary>
    /// 展示离开等候室弹框
    /// </summary>
    /// <param name="type">离开类型，1-离开等候室</param>
    private void ShowLeaveWaitingRoomDialog(int type)
    {
        // type only reaches the log; the same dialog is shown for any value.
        Log.Debug($"展示等候室离开弹框：{type}");
        var dialog = new TipsModule.EndMeetingDialog
        {
            Owner = MainWindow.Instance(),
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        // Modal, so this call blocks until the dialog closes.
        dialog.ShowDialog();
    }

    public void LeaveWaitingRoom()
    {
        // Leaves at once with leaveType "1", with no tip or delay first.
        CloseRtc("1");
        CloseElectronRtc(ErrorCode.LeaveWaitingRoom);
        // 正常退出
        ((App)System.Windows.Application.Current).Exit(false);
    }

    private static void CloseRtc(string leaveType)
    {
        RtcMessageController.IsClosing = true;
        // leaveType is the only property of the data object, for example { leaveType = "2" } after
        // removal or remote login.
        CommandController.SendCommand(new()
        {
            command = "QUIT_WAITING_ROOM",
            data = new { leaveType }
        }, false);
        RtcMessageController.CloseWebsocketClient();
    }

    private static void CloseElectronRtc(ErrorCode errorCode)
    {
        // isNormal is true on every path, removal included; the projection names the other two
        // properties Code and Description.
        CommandController.SendCommandToElectronServer(new()
        {
            command = "Notify_Quit_Meeting",
            data = new { isNormal = true, errorCode.Code, errorCode.Description }
        }, true);
    }
}
