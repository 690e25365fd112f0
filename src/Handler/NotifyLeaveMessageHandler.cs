/*
 * Handles the host ending the meeting by closing the main window. If the end-meeting dialog is
 * already showing, it only logs and returns. For a non-host it shows a tip, waits three seconds,
 * then sends an OVER command with reason "2" and the host-ended description. The close event fires
 * after that, or at once for the host.
 */
using lansaTor.Controllers;
using lansaTor.Utils;
using log4net;
using System;
using System.Threading.Tasks;

namespace lansaTor.Handler
{
    public class NotifyLeaveMessageHandler : IMessageHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NotifyLeaveMessageHandler));
        private static NotifyLeaveMessageHandler _instance;
        private static readonly object LockObject = new object();

        private NotifyLeaveMessageHandler()
        {
        }

        public static NotifyLeaveMessageHandler GetInstance()
        {
            if (_instance == null)
            {
                lock (LockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new NotifyLeaveMessageHandler();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it: the three-second delay does not
        /// hold them up, and exceptions thrown after the await do not reach them.
        /// </summary>
        public async void ProcessMessage(EventArgs eventArgs)
        {
            if (GlobalMeetingInfo.IsShowingEndMeetingDialog)
            {
                Log.Info("The meeting is currently ending, please wait a moment...");
                return;
            }
            if (!GlobalMeetingInfo.IsHost())
            {
                InternalEvents.TriggerMainWindowTopTipChanged("主持人结束了会议");
                await Task.Delay(TimeSpan.FromSeconds(3));
                CommandController.SendCommand(new CommandArgs { command = "OVER", data = new { reason = "2", error_info = ErrorCode.HostEndedMeeting.Description } });
            }
            InternalEvents.TriggerMainWindowClose(ErrorCode.HostEndedMeeting, false);
        }
    }
}
