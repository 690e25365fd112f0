/*
 * Shares one RspQueryMeetingTimeMessageHandler, built lazily the first time GetInstance runs.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class RspQueryMeetingTimeMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(RspQueryMeetingTimeMessageHandler));
        private static RspQueryMeetingTimeMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, so no other code can construct one.
        /// </summary>
        private RspQueryMeetingTimeMessageHandler()
        {
        }
        public static RspQueryMeetingTimeMessageHandler GetInstance()
        {
            // Skips the lock once set, and the inner null test stops two racing first callers from
            // each creating an object.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new RspQueryMeetingTimeMessageHandler();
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
