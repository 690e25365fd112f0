/*
 * Brings the meeting window to the front when a message arrives, without reading the message's
 * contents. GetInstance hands out one lazily created shared instance, and ProcessMessage queues
 * the window work on the application dispatcher, so window properties are changed on the UI
 * thread.
 */
using lansaTor.Controllers;
using log4net;
using System;
using System.Windows;

namespace lansaTor.Handler
{
    public class ActiveMeetingMessageHandler : IMessageHandler
    {
        private static ActiveMeetingMessageHandler _instance;
        private static readonly ILog Log = LogManager.GetLogger(typeof(ActiveMeetingMessageHandler));
        private static readonly object LockObject = new object();
        private ActiveMeetingMessageHandler()
        {

        }

        public static ActiveMeetingMessageHandler GetInstance()
        {
            // The first check skips the lock once the instance exists; the second, inside the
            // lock, stops two racing threads from each creating one.
            if (_instance != null) return _instance;
            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new ActiveMeetingMessageHandler();
                }
            }
            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // 会议窗口
                Window window = null;
                // Instance() is called only when the static field is already set; otherwise
                // nothing happens.
                if (MainWindow.instance != null)
                {
                    window = MainWindow.Instance();
                }
                if (window != null)
                {
                    WindowState windowState = window.WindowState;
                    // A minimized or normal window is shown as Normal, and a maximized one stays
                    // Maximized, so restoring never shrinks it.
                    if (windowState == WindowState.Normal || windowState == WindowState.Minimized)
                    {
                        window.WindowState = WindowState.Normal;
                    }
                    else if (windowState == WindowState.Maximized)
                    {
                        window.WindowState = WindowState.Maximized;
                    }
                    // Setting Topmost and then clearing it raises the window above others without
                    // leaving it pinned there.
                    window.Topmost = true;
                    window.Activate();
                    window.Topmost = false;
                }
            });
        }
    }
}
