/*
 * Records from a switch notice whether the meeting is live-streaming, using a lazily created
 * singleton handler.
 */
using System;
using Newtonsoft.Json;
using log4net;
using lansaTor.Controllers;
using lansaTor.Common.Utils;
namespace lansaTor.Handler
{
    public class NtySwitchLiveStreamStatusMessageHandler : IMessageHandler
    {
        private static readonly object LockObject = new object();
        private static NtySwitchLiveStreamStatusMessageHandler _instance=null;
        private NtySwitchLiveStreamStatusMessageHandler()
        {
        }

        public static NtySwitchLiveStreamStatusMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }
            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new NtySwitchLiveStreamStatusMessageHandler();
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            MessageEventArgs parsedEventArgs = (MessageEventArgs)eventArgs;
            string switchStatus = parsedEventArgs.data.switchStatus;
            // Only the exact, case-sensitive string "start" sets IsLive to true; "Start", an empty
            // value or null all set it false. A wrong argument type makes the cast throw to the
            // caller, since nothing here catches it.
            GlobalMeetingInfo.Meeting.IsLive = (switchStatus == "start");
        }
    }
}
