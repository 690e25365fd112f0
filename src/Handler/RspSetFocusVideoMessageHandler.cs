/*
 * Handles the reply to a set-focus-video request. The boolean result is read at once, then logged
 * on the WPF dispatcher, and a false result raises a main-window top tip with a failure message.
 * GetInstance hands out one shared instance.
 */
using lansaTor.Controllers;
using log4net;
using System;
using System.Windows;

namespace lansaTor.Handler
{
    public class RspSetFocusVideoMessageHandler : IMessageHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RspSetFocusVideoMessageHandler));

        private static RspSetFocusVideoMessageHandler _instance = null;

        private static readonly object LockObject = new object();

        private RspSetFocusVideoMessageHandler()
        {
        }

        public static RspSetFocusVideoMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }

            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new RspSetFocusVideoMessageHandler();
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var messageEventArgs = (MessageEventArgs)eventArgs;
            dynamic data = messageEventArgs.data;

            bool result = data["result"];

            // InvokeAsync queues the work on the UI thread and returns without waiting, so the log
            // entry and the tip happen there, not on the thread that delivered the message.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Log.Info(result);
                if (!result)
                {
                    InternalEvents.TriggerMainWindowTopTipChanged("设置失败，请稍后重试", 3, 0);
                }
            });
        }
    }
}
