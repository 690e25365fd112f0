/*
 * Returns one shared NtyChangeTmpuseridMessageHandler, made on demand by GetInstance.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class NtyChangeTmpuseridMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(NtyChangeTmpuseridMessageHandler));
        /// <summary>
        /// Holds the only instance once GetInstance has created it.
        /// </summary>
        private static NtyChangeTmpuseridMessageHandler instance;
        private static readonly object lockObject = new object();
        private NtyChangeTmpuseridMessageHandler()
        {
        }
        public static NtyChangeTmpuseridMessageHandler GetInstance()
        {
            // Skips the lock after creation; the inner check under the lock keeps racing first
            // calls from making a second one.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new NtyChangeTmpuseridMessageHandler();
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
