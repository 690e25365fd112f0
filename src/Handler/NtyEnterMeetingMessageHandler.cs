/*
 * Lazily builds one NtyEnterMeetingMessageHandler and hands that same object to every GetInstance
 * caller.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class NtyEnterMeetingMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(NtyEnterMeetingMessageHandler));
        private static NtyEnterMeetingMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, leaving GetInstance as the sole way in.
        /// </summary>
        private NtyEnterMeetingMessageHandler()
        {
        }
        public static NtyEnterMeetingMessageHandler GetInstance()
        {
            // Locks only while instance is still null, and the recheck inside keeps racing callers
            // down to one construction.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new NtyEnterMeetingMessageHandler();
                    }
                }
            }
            return instance;
        }
        public void ProcessMessage(EventArgs eventArgs)
        {
        }
    }
}
