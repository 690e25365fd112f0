/*
 * Turns the reply to an invite request into a main-window top tip that reads "invitation
 * succeeded" or "invitation failed".
 */
using lansaTor.Controllers;
using System;

namespace lansaTor.Handler
{
    public class RspInviteHMessageHandler : IMessageHandler
    {
        private static readonly object LockObject = new();
        private static RspInviteHMessageHandler _instance;

        private RspInviteHMessageHandler() { }

        public static RspInviteHMessageHandler GetInstance()
        {
            if (_instance != null)
                return _instance;

            lock (LockObject)
            {
                _instance ??= new RspInviteHMessageHandler();
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var messageEventArgs = (MessageEventArgs)eventArgs;
            // Compared as text, so only a value equal to the string "true" gives the success
            // wording. Anything else, including "True", gives the failure wording.
            string result = messageEventArgs.data["result"] == "true" ? "成功" : "失败";
            InternalEvents.TriggerMainWindowTopTipChanged("邀请" + result, 3);
        }
    }
}
