/*
 * Mirrors a translate-status notification into the shared meeting state by turning its status
 * field into a boolean.
 */
using System;
using lansaTor.Controllers;

namespace lansaTor.Handler
{
    public class NtyTranslateChangedMessageHandler : IMessageHandler
    {
        private static NtyTranslateChangedMessageHandler _instance;
        private static readonly object LockObject = new();

        private NtyTranslateChangedMessageHandler()
        {
        }

        public static NtyTranslateChangedMessageHandler GetInstance()
        {
            if (_instance != null) return _instance;
            lock (LockObject)
            {
                if (_instance == null) _instance = new NtyTranslateChangedMessageHandler();
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            MessageEventArgs e = (MessageEventArgs)eventArgs;
            string status = e.data["status"];
            // Only the exact string "on" enables translation; "ON", "off" or any other value sets
            // Translate to false.
            GlobalMeetingInfo.Meeting.Translate = status == "on";
        }
    }
}
