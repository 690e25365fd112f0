/*
 * Maintains exactly one ResponseSetSingleGlobalPerspectiveLayoutMessageHandler, created on demand
 * by GetInstance and returned to every later caller.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using log4net;
using Newtonsoft.Json;
using System;

namespace lansaTor.Handler
{
    public class ResponseSetSingleGlobalPerspectiveLayoutMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ResponseSetSingleGlobalPerspectiveLayoutMessageHandler));
        private static ResponseSetSingleGlobalPerspectiveLayoutMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, leaving GetInstance as the only route to an instance.
        /// </summary>
        private ResponseSetSingleGlobalPerspectiveLayoutMessageHandler()
        {
        }
        public static ResponseSetSingleGlobalPerspectiveLayoutMessageHandler GetInstance()
        {
            // Fast unlocked test first; if it sees null, the lock is taken and the test repeated
            // so that concurrent first calls cannot create two separate objects.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new ResponseSetSingleGlobalPerspectiveLayoutMessageHandler();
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
