/*
 * Applies the server's reply to a whiteboard-collaboration switch to the shared meeting state,
 * storing the result flag and the local account id on the calling thread. One lazily created
 * instance serves all such messages.
 */
using lansaTor.Controllers;
using System;

namespace lansaTor.Handler
{
    public class ResponseSwitchWhiteboardCollaborationMessageHandler : IMessageHandler
    {
        private static readonly object LockObject = new();
        private static ResponseSwitchWhiteboardCollaborationMessageHandler _instance;

        private ResponseSwitchWhiteboardCollaborationMessageHandler() { }

        public static ResponseSwitchWhiteboardCollaborationMessageHandler GetInstance()
        {
            if (_instance != null)
                return _instance;

            lock (LockObject)
            {
                // The unlocked check above skips locking once the instance exists. Rechecking here
                // under the lock keeps two racing callers from each building one.
                _instance ??= new ResponseSwitchWhiteboardCollaborationMessageHandler();
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var messageEventArgs = (MessageEventArgs)eventArgs;
            bool result = messageEventArgs.data["result"];
            GlobalMeetingInfo.Meeting.WhiteBoardCollaboration = result;
            // Set whatever the result is, so a false reply still records the local account.
            GlobalMeetingInfo.Meeting.WhiteBoardCollaborationAid = GlobalMeetingInfo.LocalAccountId;
        }
    }
}
