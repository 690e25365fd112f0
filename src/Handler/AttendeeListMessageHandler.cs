/*
 * Keeps a single, lazily built AttendeeListMessageHandler that every caller shares through
 * GetInstance.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class AttendeeListMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(AttendeeListMessageHandler));
        private static AttendeeListMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, so GetInstance is the only way to get an object.
        /// </summary>
        private AttendeeListMessageHandler()
        {
        }
        public static AttendeeListMessageHandler GetInstance()
        {
            // The outer null test lets later calls skip the lock, and the inner one stops two
            // first callers from each creating an instance.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new AttendeeListMessageHandler();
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
