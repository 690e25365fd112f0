/*
 * Copies the status field of each incoming message into the meeting's AllowTranscribe flag, using
 * one shared, lazily created instance.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class NtyTranscribeChangedMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(NtyTranscribeChangedMessageHandler));
        private static NtyTranscribeChangedMessageHandler instance;
        private static readonly object lockObject = new object();
        private NtyTranscribeChangedMessageHandler()
        {
        }
        public static NtyTranscribeChangedMessageHandler GetInstance()
        {
            // Locking happens only before instance exists, and the inner test stops concurrent
            // first calls from creating two objects.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new NtyTranscribeChangedMessageHandler();
                    }
                }
            }
            return instance;
        }
        /// <summary>
        /// Mirrors NtyTranslateChanged: only "on" allows transcription; the UI reads the flag when
        /// OnNtyTranscribeChangedEvent is raised after this.
        /// </summary>
        public void ProcessMessage(EventArgs eventArgs)
        {
            // Any EventArgs other than MessageEventArgs makes this cast throw
            // InvalidCastException.
            MessageEventArgs e = (MessageEventArgs)eventArgs;
            string status = e.data["status"];
            // The comparison is case-sensitive and ordinal, so "On", "ON" or a null status all set
            // the flag to false.
            GlobalMeetingInfo.Meeting.AllowTranscribe = status == "on";
        }
    }
}
