/*
 * Gives all callers the same RspCheckSubTitleStatusMessageHandler, created lazily by GetInstance.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class RspCheckSubTitleStatusMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(RspCheckSubTitleStatusMessageHandler));
        /// <summary>
        /// Stays null until the first GetInstance call, then keeps the created object.
        /// </summary>
        private static RspCheckSubTitleStatusMessageHandler instance;
        private static readonly object lockObject = new object();
        private RspCheckSubTitleStatusMessageHandler()
        {
        }
        public static RspCheckSubTitleStatusMessageHandler GetInstance()
        {
            // Locking happens only while instance is null, and the recheck inside the lock
            // prevents duplicate construction under concurrent first calls.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new RspCheckSubTitleStatusMessageHandler();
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
