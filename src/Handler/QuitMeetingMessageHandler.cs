/*
 * Closes the main window when a quit-meeting notification arrives, passing ElectronEndMeeting as
 * the reason. The whole message is logged first as single-line JSON.
 */
using System;
using System.Windows;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.Utils;
using log4net;

namespace lansaTor.Handler
{
    public class QuitMeetingMessageHandler : IMessageHandler
    {
        private static QuitMeetingMessageHandler _instance;
        private static readonly object LockObject = new();
        private static readonly ILog Log = LogManager.GetLogger(typeof(QuitMeetingMessageHandler));

        private QuitMeetingMessageHandler()
        {
        }

        public static QuitMeetingMessageHandler GetInstance()
        {
            if (_instance != null) return _instance;
            lock (LockObject)
            {
                if (_instance == null) _instance = new QuitMeetingMessageHandler();
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var msgEvt = (MessageEventArgs)eventArgs;
            Log.Info("receive Quit_Meeting notify message,MessageEventArgs:" + msgEvt.ToJson(Newtonsoft.Json.Formatting.None));
            // Invoke runs the delegate on the UI thread and blocks this caller until it finishes,
            // so the close trigger has run before ProcessMessage returns. The MainWindow null
            // check skips the trigger entirely when no main window exists.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Application.Current.MainWindow != null)
                {
                    InternalEvents.TriggerMainWindowClose(ErrorCode.ElectronEndMeeting);
                }
            });
        }
    }
}
