/*
 * Handles the reply to an extend-meeting-time request, acting only when the local account is a
 * host. On success it shows a top tip, sets MeetingRoomRemainMessageHandler.FirstReceive, and
 * hides the last-ten-minutes tip window and stops its countdown. Any other result goes to the
 * extend dialog as a failure.
 */
using lansaTor.Controllers;
using lansaTor.Models;
using lansaTor.TipsModule;
using System;
using System.Windows;

namespace lansaTor.Handler
{
    public class RspExtendMeetingTimeMessageHandler : IMessageHandler
    {
        private static readonly object LockObject = new();
        private static RspExtendMeetingTimeMessageHandler _instance;

        private RspExtendMeetingTimeMessageHandler() { }

        public static RspExtendMeetingTimeMessageHandler GetInstance()
        {
            if (_instance != null)
                return _instance;

            lock (LockObject)
            {
                _instance ??= new RspExtendMeetingTimeMessageHandler();
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var messageEventArgs = (MessageEventArgs)eventArgs;
            int extendResult = messageEventArgs.data["extendResult"];

            Attendee host = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
            // The lookup runs on the calling thread. If the local attendee is missing or is not a
            // host, the reply is dropped and the UI does not change.
            if (host != null && RoleEnumHelper.IsHost(host.role))
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // Only 1 counts as success; any other value, such as 0 or 2, goes to
                    // ExtendFail.
                    if (extendResult == 1)
                    {
                        lansaTor.Controllers.InternalEvents.TriggerMainWindowTopTipChanged("延长会议成功", 3);
                        //重新开始监听倒计时
                        MeetingRoomRemainMessageHandler.FirstReceive = true;
                        // The window is hidden only if it is visible, but the countdown is stopped
                        // either way.
                        if (LastTenMinutetTips.GetInstance().IsVisible)
                            LastTenMinutetTips.GetInstance().Hide();
                        LastTenMinutetTips.GetInstance().StopCountdown();
                    }
                    else
                    {
                        ExtendMeetingDialog.GetInstance().ExtendFail();
                    }
                });
            }
        }
    }
}
