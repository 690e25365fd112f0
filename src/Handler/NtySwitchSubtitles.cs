/*
 * Updates attendee-subtitle state when the host switches subtitles on or off, and hosts ignore the
 * message. Non-hosts read the result and switchStatus flags, then on the UI thread close any open
 * caption with a tip if permission was withdrawn. Finally they store the new status on the meeting
 * and announce whether attendees may open subtitles.
 */
using System.Windows;
using lansaTor.Controllers;
using log4net;

namespace lansaTor.Handler
{
    public class NtySwitchSubtitles : IMessageHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NtySwitchSubtitles));
        private static NtySwitchSubtitles _instance;
        private static readonly object LockObject = new();

        private NtySwitchSubtitles()
        {
        }

        public static NtySwitchSubtitles GetInstance()
        {
            if (_instance != null) return _instance;
            lock (LockObject)
            {
                if (_instance == null) _instance = new NtySwitchSubtitles();
            }

            return _instance;
        }

        public void ProcessMessage(System.EventArgs eventArgs)
        {
            if (GlobalMeetingInfo.IsHost()) return;
            Log.Debug($"非主持人需要响应:{eventArgs}");
            var e = (MessageEventArgs)eventArgs;
            bool result = e.data["result"];
            bool switchStatus = e.data["switchStatus"];

            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Captions close only after a successful switch to off while they are open: result
                // true, switchStatus false and IsOpenCaption true turn them off, while result
                // false leaves them alone.
                if (!switchStatus && result && GlobalMeetingInfo.IsOpenCaption)
                {
                    GlobalMeetingInfo.IsOpenCaption = false;
                    InternalEvents.TriggerControlCaption(false);
                    InternalEvents.TriggerMainWindowTopTipChanged("主持人已关闭字幕权限", 3);
                }

                GlobalMeetingInfo.Meeting.AttendeeSubtitlesStatus = switchStatus;

                //允许与会者开启字幕
                InternalEvents.TriggerAllowAttendeeOpen(GlobalMeetingInfo.Meeting.AttendeeSubtitlesStatus);
            });
        }
    }
}
