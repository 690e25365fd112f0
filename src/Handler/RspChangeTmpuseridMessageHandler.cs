/*
 * Returns one shared RspChangeTmpuseridMessageHandler, created the first time GetInstance is
 * called.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class RspChangeTmpuseridMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(RspChangeTmpuseridMessageHandler));
        private static RspChangeTmpuseridMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, so nothing outside can make another.
        /// </summary>
        private RspChangeTmpuseridMessageHandler()
        {
        }
        public static RspChangeTmpuseridMessageHandler GetInstance()
        {
            // No lock after the first creation; the inner check stops a second object when two
            // threads race on the first call.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new RspChangeTmpuseridMessageHandler();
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
