/*
 * Handles a notice that all-member focus video was cancelled: it clears the meeting's stored focus
 * user, shows a main-window top tip and signals that the user named in the message is no longer in
 * focus. Failures are logged, not thrown.
 */
using System;
using Newtonsoft.Json;
using log4net;
using lansaTor.Common.Utils;
using lansaTor.Controllers;

namespace lansaTor.Handler
{
    public class NtyCancelFocusVideoMessageHandler : IMessageHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NtyCancelFocusVideoMessageHandler));
        private static readonly object LockObject = new object();
        private static NtyCancelFocusVideoMessageHandler _instance = null;
        private NtyCancelFocusVideoMessageHandler()
        {
        }

        /// <summary>
        /// The unlocked check skips the lock once the instance is built; the second check inside
        /// the lock keeps racing threads from creating two instances.
        /// </summary>
        public static NtyCancelFocusVideoMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }
            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new NtyCancelFocusVideoMessageHandler();
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            try
            {
                MessageEventArgs parsedEventArgs = (MessageEventArgs)eventArgs;
                Log.Debug("焦点视频:" + parsedEventArgs.ToJson<MessageEventArgs>());
                String focusUserId = parsedEventArgs.data.focusUserId;
                GlobalMeetingInfo.Meeting.FocusUser = "";
                InternalEvents.TriggerMainWindowTopTipChanged("主持人已取消全员焦点视频");
                // The id comes from the message rather than from the cleared FocusUser field, so
                // listeners are told which user left focus.
                InternalEvents.TriggerFocusVideoChanged(focusUserId, false);
            }
            catch (Exception ex)
            {
                Log.Error("焦点视频逻辑执行异常，ex:" + ex.Message, ex);
            }
        }
    }
}
