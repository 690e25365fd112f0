/*
 * Provides one shared RspQueryOldVersionUserMessageHandler, created on the first GetInstance call
 * and reused afterwards.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class RspQueryOldVersionUserMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(RspQueryOldVersionUserMessageHandler));
        private static RspQueryOldVersionUserMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, leaving GetInstance as the only factory.
        /// </summary>
        private RspQueryOldVersionUserMessageHandler()
        {
        }
        public static RspQueryOldVersionUserMessageHandler GetInstance()
        {
            // Checked without the lock for later calls and again under it, so threads that race on
            // the first call still share one instance.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new RspQueryOldVersionUserMessageHandler();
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
