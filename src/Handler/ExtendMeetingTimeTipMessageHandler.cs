/*
 * Offers the host a meeting-extension prompt, based on a time value in the message. Only the host
 * reacts, and only when the value comes to at least 15 after the division below.
 */
using lansaTor.Controllers;
using System;

namespace lansaTor.Handler
{
    public class ExtendMeetingTimeTipMessageHandler : IMessageHandler
    {
        private static ExtendMeetingTimeTipMessageHandler _instance;
        private static readonly object LockObject = new object();
        private ExtendMeetingTimeTipMessageHandler()
        {

        }

        public static ExtendMeetingTimeTipMessageHandler GetInstance()
        {
            if (_instance != null) return _instance;
            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new ExtendMeetingTimeTipMessageHandler();
                }
            }
            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            if (GlobalMeetingInfo.IsHost())
            {
                MessageEventArgs messageEvent = (MessageEventArgs)eventArgs;
                // The value is divided by 60 and truncated by the int cast, so 899 gives 14 and
                // shows nothing, while 900 gives 15.
                int time = (int)(messageEvent.data["time"] / 60);
                if (time >= 15)
                {
                    InternalEvents.TriggerMainWindowExtendMeetingChanged(time, 230, 300);
                }
            }

        }
    }
}
