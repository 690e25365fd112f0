/*
 * Lazily creates one LeaveMessageHandler and shares it through GetInstance.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class LeaveMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(LeaveMessageHandler));
        private static LeaveMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, so no other code can create a second object.
        /// </summary>
        private LeaveMessageHandler()
        {
        }
        public static LeaveMessageHandler GetInstance()
        {
            // The lock is entered only while instance is null; the recheck inside stops two
            // threads from both constructing.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new LeaveMessageHandler();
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
