/*
 * Applies an all-mute notice to the shared meeting state and informs the user. It copies the
 * self-unmute permission and mute time from the message and marks the meeting as all-muted. It
 * then shows a top tip whose wording depends on whether the local account issued the mute. When
 * another account did and the local user is not host, the all-mute event is also raised with the
 * operator id.
 */
using lansaTor.Controllers;
using Newtonsoft.Json;
using System;

namespace lansaTor.Handler
{
    public class NotifyAllSoundMuteMessageHandler : IMessageHandler
    {
        private static NotifyAllSoundMuteMessageHandler _instance;
        private static readonly object LockObject = new object();

        private NotifyAllSoundMuteMessageHandler()
        {
        }

        public static NotifyAllSoundMuteMessageHandler GetInstance()
        {
            if (_instance == null)
            {
                lock (LockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new NotifyAllSoundMuteMessageHandler();
                    }
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var args = (MessageEventArgs)eventArgs;
            string operatorAid = args.data["operatorAid"];
            GlobalMeetingInfo.Meeting.AllowSelfRelieve = args.data["allowSelfRelieve"];
            // A null allSoundOffTime falls back to 0.
            GlobalMeetingInfo.Meeting.AllSoundOffTime = args.data["allSoundOffTime"] ?? 0L;
            GlobalMeetingInfo.Meeting.AllSoundOff = true;
            if (operatorAid == GlobalMeetingInfo.LocalAccountId)
            {
                InternalEvents.TriggerMainWindowTopTipChanged("已开启全员静音");
            }
            else
            {
                InternalEvents.TriggerMainWindowTopTipChanged("主持人已开启全员静音");
                if (!GlobalMeetingInfo.IsHost())
                {
                    InternalEvents.TriggerAllMute(operatorAid);
                }
            }
        }
    }
}
