/*
 * Copies the lang field of a set-transcribe-language reply onto the shared meeting's Lang, with no
 * validation and no event raised afterwards.
 */
using System;
using lansaTor.Controllers;

namespace lansaTor.Handler
{
    public class ResponseSetTranscribeLanguageMessageHandler : IMessageHandler
    {
        private static ResponseSetTranscribeLanguageMessageHandler _instance;
        private static readonly object LockObject = new();

        private ResponseSetTranscribeLanguageMessageHandler()
        {
        }

        public static ResponseSetTranscribeLanguageMessageHandler GetInstance()
        {
            if (_instance != null) return _instance;
            lock (LockObject)
            {
                if (_instance == null) _instance = new ResponseSetTranscribeLanguageMessageHandler();
            }

            return _instance;
        }


        public void ProcessMessage(EventArgs eventArgs)
        {
            var e = (MessageEventArgs)eventArgs;

            var meeting = GlobalMeetingInfo.Meeting;
            // Whatever lang the reply carries replaces the previous value, and the rest of the
            // message is not consulted.
            meeting.Lang = e.data["lang"];
            
        }
    }
}
