/*
 * Stores the server's reply to a whiteboard-sharing switch in the shared meeting state, together
 * with the local account id, without dispatching to the UI thread. A single instance, created on
 * first request, is reused.
 */
using lansaTor.Controllers;
using System;

namespace lansaTor.Handler
{
    public class ResponseSwitchWhiteboardSharingMessageHandler : IMessageHandler
    {
        private static readonly object LockObject = new();
        private static ResponseSwitchWhiteboardSharingMessageHandler _instance;

        private ResponseSwitchWhiteboardSharingMessageHandler() { }

        public static ResponseSwitchWhiteboardSharingMessageHandler GetInstance()
        {
            if (_instance != null)
                return _instance;

            lock (LockObject)
            {
                // The null-coalescing assignment under the lock creates the instance at most once,
                // even when threads race past the first check.
                _instance ??= new ResponseSwitchWhiteboardSharingMessageHandler();
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var messageEventArgs = (MessageEventArgs)eventArgs;
            bool result = messageEventArgs.data["result"];
            GlobalMeetingInfo.Meeting.WhiteBoardSharing = result;
            GlobalMeetingInfo.Meeting.WhiteBoardSharingAid = GlobalMeetingInfo.LocalAccountId;
        }
    }
}
