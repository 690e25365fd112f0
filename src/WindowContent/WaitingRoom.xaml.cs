/*
 * Shows the meeting waiting room and reacts to static meeting events until the local user is
 * admitted, removed or leaves. Notifications apply only when their target account is empty or
 * matches the local account. Admission sends a quit-waiting-room command with leave type "3",
 * closes the websocket and then enters the room through the main window. Removal, remote login and
 * leaving instead also notify the Electron server with an error code and then exit the
 * application.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using lansaTor.Controllers;
using lansaTor.TipsModule;
using lansaTor.Utils;
using log4net;

namespace lansaTor.WindowContent
{
    /// <summary>
    /// WaitingRoom.xaml 的交互逻辑
    /// </summary>
    public partial class WaitingRoom
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WaitingRoom));
        
        public WaitingRoom()
        {
            InitializeComponent();
            // Window_Loaded is empty, so all setup happens in this constructor.
            Loaded += Window_Loaded;
            // These are static events; EnterMeeting removes the handlers once the user is admitted.
            MessageEvents.OnNtyEnterRoomEvent += EnterMeeting;
            MessageEvents.OnNtyRemoveFromWaitingRoomEvent += RemoveFromWaitingRoom;
            InternalEvents.OnMainWindowClose += InternalEvents_OnWaitingRoomWindowClose;
            
            // Values are read once here, so GlobalMeetingInfo must already be filled before the
            // page is built.
            MeetingTitle.Text = GlobalMeetingInfo.Meeting.Title;
            MeetingNum.Text = GlobalMeetingInfo.Meeting.Pmi.ToString();
            NickName.Text = GlobalMeetingInfo.LocalAttendeeName;
        }
        
        /// <summary>
        /// 收到可以入会的通知
        /// </summary>
        private void EnterMeeting(object? sender, WaitRemoveEventArgs e)
        {
            Dispatcher.InvokeAsync((() =>
            {
                // An empty target means the notice is for everyone, including the local user.
                if (!string.IsNullOrEmpty(e.targetAccountId) && e.targetAccountId != GlobalMeetingInfo.LocalAccountId) {
                    return;
                }
                Log.Debug("等候室入会");
                MessageEvents.OnNtyEnterRoomEvent -= EnterMeeting;
                MessageEvents.OnNtyRemoveFromWaitingRoomEvent -= RemoveFromWaitingRoom;
                InternalEvents.OnMainWindowClose -= InternalEvents_OnWaitingRoomWindowClose;
                // Not awaited, so the handler returns at once while CloseRtc waits 1000 ms, closes
                // the socket and then calls EnterRoomAct.
                CloseRtc("3");
            }));
        }
        
        private void RemoveFromWaitingRoom(object? sender, WaitRemoveEventArgs e)
        {
            Dispatcher.InvokeAsync(async () =>
            {
                if (!string.IsNullOrEmpty(e.targetAccountId) && e.targetAccountId != GlobalMeetingInfo.LocalAccountId) {
                    return;
                }
                InternalEvents.TriggerMainWindowTopTipChanged("您已被主持人移出当前会议", 1000);
                // CloseRtc's own 1000 ms delay runs alongside the delay below, so the socket close
                // and the Electron notice happen at about the same time before Exit.
                _ = CloseRtc("2");
                await Task.Delay(TimeSpan.FromMilliseconds(1000));
                CloseElectronRtc(ErrorCode.RemoveFromWaitingRoom);
                ((App)Application.Current).Exit();
            });
        }
        
        // 关闭活动等候室
        private void InternalEvents_OnWaitingRoomWindowClose(ErrorCode arg1, bool arg2)
        {
            // The method group binds to the parameterless LeaveWaitingRoom, so both event
            // arguments are ignored.
            Dispatcher.InvokeAsync(LeaveWaitingRoom);
        }
        
        public async void OnRemoteLogin()
        {
            // The tip is shown for 1000 ms before anything is closed.
            InternalEvents.TriggerMainWindowTopTipChanged("您已在其他设备登录", 1000);
            await Task.Delay(TimeSpan.FromMilliseconds(1000));
            CloseRtc("2");
            CloseElectronRtc(ErrorCode.RemoveFromWaitingRoom);
            ((App)Application.Current).Exit();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        // 离开等候室
        private void LeaveWaitingRoom(object sender, MouseButtonEventArgs e)
        {
            Log.Debug("点击了离开等候室按钮");
            // The type value is only logged; the dialog is the same for every type.
            ShowLeaveWaitingRoomDialog(1);
        }
        
        /// <summary>
        /// 展示离开等候室弹框
        /// </summary>
        /// <param name="type"><code>离开会议类型</code></param>
        private void ShowLeaveWaitingRoomDialog(int type)
        {
            Log.Debug($"展示等候室离开弹框：{type}");
            var endMeetingDialog = new EndMeetingDialog();
            endMeetingDialog.Owner = MainWindow.Instance();
            endMeetingDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog is modal, so this handler blocks until the dialog closes.
            endMeetingDialog.ShowDialog();
        }
        
        public void LeaveWaitingRoom()
        {
            // Leave type "1" does not trigger EnterRoomAct in CloseRtc.
            _ = CloseRtc("1");
            CloseElectronRtc(ErrorCode.LeaveWaitingRoom);
            ((App) Application.Current).Exit();
        }
        
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local")]
        private static async Task CloseRtc(string leaveType)
        {
            // The flag is set before the quit command, so the controller is marked as closing
            // before the socket goes down.
            RtcMessageController.IsClosing = true;
            CommandController.SendCommand(new()
            {
                command = "QUIT_WAITING_ROOM",
                data = new { leaveType }
            });
            // The 1000 ms pause comes between sending the quit command and closing the websocket.
            await Task.Delay(1000);
            RtcMessageController.CloseWebsocketClient(true);
            // Only the admission path ("3") goes on into the meeting; types "1" and "2" stop after
            // closing.
            if (leaveType == "3")
                MainWindow.MainInstance.EnterRoomAct();
        }

        private static void CloseElectronRtc(ErrorCode errorCode)
        {
            // isWaitRoom is always true here, and the reason and description come straight from
            // the ErrorCode passed in.
            CommandController.SendCommandToElectronServer(new()
            {
                command = "Notify_Quit_Meeting",
                data = new
                {
                    isWaitRoom = true,
                    reason = errorCode.Code,
                    description = errorCode.Description
                }
            });
        }
    }
}
