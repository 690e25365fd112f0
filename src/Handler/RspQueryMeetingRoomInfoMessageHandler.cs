/*
 * Keeps one process-wide RspQueryMeetingRoomInfoMessageHandler, created on demand and returned by
 * GetInstance.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class RspQueryMeetingRoomInfoMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(RspQueryMeetingRoomInfoMessageHandler));
        private static RspQueryMeetingRoomInfoMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, so GetInstance controls every creation.
        /// </summary>
        private RspQueryMeetingRoomInfoMessageHandler()
        {
        }
        public static RspQueryMeetingRoomInfoMessageHandler GetInstance()
        {
            // After creation no lock is needed; the locked second test keeps simultaneous first
            // calls from building two instances.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new RspQueryMeetingRoomInfoMessageHandler();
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
