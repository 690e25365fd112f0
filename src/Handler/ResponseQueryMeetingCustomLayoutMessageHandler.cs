/*
 * Offers one process-wide ResponseQueryMeetingCustomLayoutMessageHandler, created under a lock on
 * the first GetInstance call and returned unchanged afterwards.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using log4net;
using Newtonsoft.Json;
using System;

namespace lansaTor.Handler
{
    public class ResponseQueryMeetingCustomLayoutMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ResponseQueryMeetingCustomLayoutMessageHandler));
        /// <summary>
        /// Null until GetInstance first runs, after which it always refers to the same object.
        /// </summary>
        private static ResponseQueryMeetingCustomLayoutMessageHandler instance;
        private static readonly object lockObject = new object();
        private ResponseQueryMeetingCustomLayoutMessageHandler()
        {
        }
        public static ResponseQueryMeetingCustomLayoutMessageHandler GetInstance()
        {
            // Double-checked locking: later calls return without locking, and the second null test
            // under the lock stops concurrent first calls from each creating an instance.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new ResponseQueryMeetingCustomLayoutMessageHandler();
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
