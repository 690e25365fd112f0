/*
 * Provides a single shared ResponseBroadcastMessageFxMessageHandler, built lazily by GetInstance
 * and reused for every later request.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class ResponseBroadcastMessageFxMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ResponseBroadcastMessageFxMessageHandler));
        private static ResponseBroadcastMessageFxMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, so outside code cannot construct extra copies.
        /// </summary>
        private ResponseBroadcastMessageFxMessageHandler()
        {
        }
        public static ResponseBroadcastMessageFxMessageHandler GetInstance()
        {
            // The outer test avoids the lock in the common case, and the inner test guarantees one
            // object when first calls overlap.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new ResponseBroadcastMessageFxMessageHandler();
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
