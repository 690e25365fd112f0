/*
 * Reverses all-mute when the cancel notice arrives. The meeting is marked not all-muted,
 * self-unmute is allowed again and the mute time is reset to 0. A top tip is then shown, worded by
 * whether the local account made the change. Unlike the mute handler, it raises no event for the
 * local audio.
 */
using lansaTor.Controllers;
using lansaTor.Utils;
using System;

namespace lansaTor.Handler
{
    public class NotifyCancelAllSoundMuteMessageHandler : IMessageHandler
    {
        private static NotifyCancelAllSoundMuteMessageHandler _instance;
        private static readonly object LockObject = new object();

        private NotifyCancelAllSoundMuteMessageHandler()
        {
        }

        public static NotifyCancelAllSoundMuteMessageHandler GetInstance()
        {
            if (_instance == null)
            {
                lock (LockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new NotifyCancelAllSoundMuteMessageHandler();
                    }
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var args = (MessageEventArgs)eventArgs;
            string operatorAid = args.data["operatorAid"];
            GlobalMeetingInfo.Meeting.AllSoundOff = false;
            GlobalMeetingInfo.Meeting.AllowSelfRelieve = true;
            GlobalMeetingInfo.Meeting.AllSoundOffTime = 0;
            // This compares string values; a null operatorAid never equals a non-null local id, so
            // the host wording would be shown.
            if (operatorAid == GlobalMeetingInfo.LocalAccountId)
            {
                InternalEvents.TriggerMainWindowTopTipChanged("已解除全员静音");
            }
            else
            {
                InternalEvents.TriggerMainWindowTopTipChanged("主持人已解除全员静音");
            }
        }
    }
}
