/*
 * Handles the reply to a focus-video replace request. It reads the boolean result from the message
 * data, then on the WPF dispatcher logs it and raises a main-window top tip only when the result
 * is false. GetInstance hands out one shared instance.
 */
using lansaTor.Controllers;
using log4net;
using System;
using System.Windows;

namespace lansaTor.Handler
{
    public class RspReplaceFocusVideoMessageHandler : IMessageHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RspReplaceFocusVideoMessageHandler));

        private static RspReplaceFocusVideoMessageHandler _instance = null;

        private static readonly object LockObject = new object();

        private RspReplaceFocusVideoMessageHandler()
        {
        }

        /// <summary>
        /// Once the instance is set, it is returned without locking; the lock and the second null
        /// check keep two first callers from each creating one.
        /// </summary>
        public static RspReplaceFocusVideoMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }

            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new RspReplaceFocusVideoMessageHandler();
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var messageEventArgs = (MessageEventArgs)eventArgs;
            dynamic data = messageEventArgs.data;

            bool result = data["result"];

            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Log.Info(result);
                if (!result)
                {
                    InternalEvents.TriggerMainWindowTopTipChanged("替换失败，请稍后重试", 3, 0);
                }
            });
        }
    }
}
