/*
 * Hands out one shared ResponseSetChatRangeMessageHandler, created lazily by GetInstance.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class ResponseSetChatRangeMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ResponseSetChatRangeMessageHandler));
        private static ResponseSetChatRangeMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, so the singleton is reached only through GetInstance.
        /// </summary>
        private ResponseSetChatRangeMessageHandler()
        {
        }
        public static ResponseSetChatRangeMessageHandler GetInstance()
        {
            // Skips locking once set; the locked recheck makes racing first calls produce just one
            // object.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new ResponseSetChatRangeMessageHandler();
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
