/*
 * When a message arrives, queues a check on the WPF dispatcher. If the main window is showing the
 * waiting room and its content is a WaitingRoom, that view's OnRemoteLogin is called. One shared
 * instance serves all messages.
 */
using lansaTor.Controllers;
using lansaTor.WindowContent;
using log4net;
using System;
using System.Windows;

namespace lansaTor.Handler
{
    public class RemoteLoginMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(RemoteLoginMessageHandler));
        private static RemoteLoginMessageHandler instance;
        private static readonly object lockObject = new object();
        private RemoteLoginMessageHandler()
        {
        }
        public static RemoteLoginMessageHandler GetInstance()
        {
            // The lock is taken only while instance is null, and the inner test keeps racing first
            // callers to one object.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new RemoteLoginMessageHandler();
                    }
                }
            }
            return instance;
        }
        public async void ProcessMessage(EventArgs eventArgs)
        {
            // Only the waiting room reacts (tip, leave, exit); in the meeting FORCE_OCCUPY covers
            // a login elsewhere. The view is read and called on the UI thread.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Evaluated when the UI thread runs the lambda, so the state at that moment
                // decides the outcome; any other content leads to no action.
                if (MainWindow.Instance().IsShowWaitingRoom()
                    && MainWindow.Instance().MainContent.Content is WaitingRoom waitingRoom)
                {
                    _log.Info("异地登录，退出等候室");
                    waitingRoom.OnRemoteLogin();
                }
            });
        }
    }
}
