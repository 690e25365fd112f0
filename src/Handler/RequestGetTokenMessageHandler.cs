/*
 * Writes the token field of a get-token message onto the object returned by
 * RtcMessageController.RtcUrlParam, then logs at debug level that the token was reset.
 */
using System;
using lansaTor.Controllers;
using lansaTor.Utils;
using log4net;

namespace lansaTor.Handler
{
    public class RequestGetTokenMessageHandler : IMessageHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RequestGetTokenMessageHandler));
        private static RequestGetTokenMessageHandler _instance;
        private static readonly object LockObject = new();

        private RequestGetTokenMessageHandler()
        {
        }

        public static RequestGetTokenMessageHandler GetInstance()
        {
            if (_instance != null) return _instance;
            lock (LockObject)
            {
                if (_instance == null) _instance = new RequestGetTokenMessageHandler();
            }

            return _instance;
        }


        public void ProcessMessage(EventArgs eventArgs)
        {
            MessageEventArgs e = (MessageEventArgs)eventArgs;
            var rtcUrlParam = RtcMessageController.RtcUrlParam;
            // The incoming token is not checked, so whatever value the message carries replaces
            // the previous token.
            rtcUrlParam.token = e.data["token"];
            Log.Debug("reset rtc url token success!");
        }
    }
}
