/*
 * Handles the reply to an allow-attendee-open request. The result and the requested switch state
 * are read first; then, on the UI thread, the meeting's attendee-subtitle flag is set and an
 * internal event is raised with the same value.
 */
using lansaTor.Controllers;
using log4net;
using System;
using System.Windows;

namespace lansaTor.Handler
{
    public class RspAllowAttendeeOpen : IMessageHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RspAllowAttendeeOpen));
        private static readonly object LockObject = new();
        private static RspAllowAttendeeOpen _instance;

        private RspAllowAttendeeOpen() { }

        public static RspAllowAttendeeOpen GetInstance()
        {
            if (_instance != null)
                return _instance;

            lock (LockObject)
            {
                _instance ??= new RspAllowAttendeeOpen();
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var messageEventArgs = (MessageEventArgs)eventArgs;
            bool result = messageEventArgs.data["result"];
            bool switchStatus = messageEventArgs.data["switchStatus"];

            // Both flags are read before queuing, so the lambda captures plain bools. InvokeAsync
            // returns without waiting for the UI work.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Log.Info(result);
                // True only if the switch was requested on and the server accepted it. For
                // example, switchStatus true with result false leaves the flag false and raises
                // the event with false.
                GlobalMeetingInfo.Meeting.AttendeeSubtitlesStatus = switchStatus && result;
                if (switchStatus && result)
                    InternalEvents.TriggerAllowAttendeeOpen(true);
                else
                    InternalEvents.TriggerAllowAttendeeOpen(false);
            });
        }
    }
}
