/*
 * Hands out one shared HasTransDurationMessageHandler, built lazily under a lock by GetInstance.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class HasTransDurationMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(HasTransDurationMessageHandler));
        private static HasTransDurationMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// The private constructor leaves GetInstance as the only source of instances.
        /// </summary>
        private HasTransDurationMessageHandler()
        {
        }
        public static HasTransDurationMessageHandler GetInstance()
        {
            // Checked once without the lock and again inside it, so racing first callers still get
            // a single object.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new HasTransDurationMessageHandler();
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
