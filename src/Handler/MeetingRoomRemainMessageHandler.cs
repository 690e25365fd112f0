/*
 * Handles a time-remaining notice for the meeting room. When the local user is host, extendFlag is
 * not "1" and time is at most 600, it restarts the last-ten-minutes countdown on the UI
 * dispatcher. The tip window is shown only on the first such message. FirstReceive is static state
 * shared across all messages.
 */
using lansaTor.Controllers;
using lansaTor.TipsModule;
using log4net;
using Newtonsoft.Json;
using System;
using System.Windows;
namespace lansaTor.Handler
{
    /// <summary>
    /// 会议室剩余时间
    /// </summary>
    public class MeetingRoomRemainMessageHandler : IMessageHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MeetingRoomRemainMessageHandler));
        private static MeetingRoomRemainMessageHandler _instance;
        private static readonly object LockObject = new object();
        /// <summary>
        /// Once this handler sets it false, nothing here sets it back, so later qualifying messages
        /// only restart the countdown.
        /// </summary>
        public static bool FirstReceive = true;

        private MeetingRoomRemainMessageHandler()
        {
        }

        public static MeetingRoomRemainMessageHandler GetInstance()
        {
            if (_instance == null)
            {
                lock (LockObject)
                {
                    // The second null check inside the lock means two threads that both saw null
                    // still create only one instance.
                    if (_instance == null)
                    {
                        _instance = new MeetingRoomRemainMessageHandler();
                    }
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var args = (MessageEventArgs)eventArgs;
            string extendFlag = args.data["extendFlag"];
            long time = args.data["time"];
            bool isHost = GlobalMeetingInfo.IsHost();
            // For example, a host getting time 540 with extendFlag "0" passes, while time 601 or
            // extendFlag "1" is ignored.
            if (isHost == true && "1".Equals(extendFlag) == false && time <= 600)
            {
                // InvokeAsync queues the work and returns without waiting, so this method may
                // finish before the tip updates.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    LastTenMinutetTips.GetInstance().StartCountdown(time);
                    if (FirstReceive)
                    {
                        FirstReceive = false;
                        LastTenMinutetTips.GetInstance().Show();
                    }
                });
            }
        }
    }
}
