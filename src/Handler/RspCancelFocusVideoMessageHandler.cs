/*
 * Reports the outcome of cancelling a meeting-wide focus video. It logs the result and shows a top
 * tip in the main window on the UI thread.
 */
using lansaTor.Controllers;
using log4net;
using System;
using System.Windows;

namespace lansaTor.Handler
{
    public class RspCancelFocusVideoMessageHandler : IMessageHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RspCancelFocusVideoMessageHandler));
        private static readonly object LockObject = new();
        private static RspCancelFocusVideoMessageHandler _instance;

        private RspCancelFocusVideoMessageHandler() { }

        public static RspCancelFocusVideoMessageHandler GetInstance()
        {
            if (_instance != null)
                return _instance;

            lock (LockObject)
            {
                _instance ??= new RspCancelFocusVideoMessageHandler();
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var messageEventArgs = (MessageEventArgs)eventArgs;

            bool result = messageEventArgs.data["result"];

            // Queued with InvokeAsync so that the tip update runs on the UI thread while
            // ProcessMessage returns at once.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Log.Info(result);
                // A true result shows that the host has cancelled focus video for everyone. A
                // false result shows that cancelling failed and to retry later.
                InternalEvents.TriggerMainWindowTopTipChanged(result ? "主持人已取消全员焦点视频" : "取消失败，请稍后重试", 3);
            });
        }
    }
}
