/*
 * Supplies a single ResponseSetGlobalPerspectiveLayoutMessageHandler to every caller, constructing
 * it the first time GetInstance is reached.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using log4net;
using Newtonsoft.Json;
using System;

namespace lansaTor.Handler
{
    public class ResponseSetGlobalPerspectiveLayoutMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ResponseSetGlobalPerspectiveLayoutMessageHandler));
        private static ResponseSetGlobalPerspectiveLayoutMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Construction is private, so the shared object is the only one.
        /// </summary>
        private ResponseSetGlobalPerspectiveLayoutMessageHandler()
        {
        }
        public static ResponseSetGlobalPerspectiveLayoutMessageHandler GetInstance()
        {
            // After creation this check returns immediately without locking; the repeated test
            // inside the lock ensures threads arriving together on the first call get one
            // instance.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new ResponseSetGlobalPerspectiveLayoutMessageHandler();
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
