/*
 * Applies the reply to a cancel-all-mute request by writing the unmuted state straight into the
 * shared meeting; the message contents are never read.
 */
using System;
using lansaTor.Controllers;

namespace lansaTor.Handler
{
    public class ResponseCancelAllSoundMuteMessageHandler : IMessageHandler
    {
        private static ResponseCancelAllSoundMuteMessageHandler _instance;
        private static readonly object LockObject = new();

        private ResponseCancelAllSoundMuteMessageHandler()
        {
        }

        public static ResponseCancelAllSoundMuteMessageHandler GetInstance()
        {
            if (_instance != null) return _instance;
            lock (LockObject)
            {
                if (_instance == null) _instance = new ResponseCancelAllSoundMuteMessageHandler();
            }

            return _instance;
        }


        public void ProcessMessage(EventArgs eventArgs)
        {
            // The three fields are reset together: all-sound-off is cleared, attendees may unmute
            // themselves again, and the mute time value returns to zero.
            GlobalMeetingInfo.Meeting.AllSoundOff = false;
            GlobalMeetingInfo.Meeting.AllowSelfRelieve = true;
            GlobalMeetingInfo.Meeting.AllSoundOffTime = 0;
        }
    }
}
