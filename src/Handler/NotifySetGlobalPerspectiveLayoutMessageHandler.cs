/*
 * Exposes one lazily created NotifySetGlobalPerspectiveLayoutMessageHandler through GetInstance,
 * and every call returns that same object.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using log4net;
using Newtonsoft.Json;
using System;

namespace lansaTor.Handler
{
    public class NotifySetGlobalPerspectiveLayoutMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(NotifySetGlobalPerspectiveLayoutMessageHandler));
        private static NotifySetGlobalPerspectiveLayoutMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, so callers must go through GetInstance.
        /// </summary>
        private NotifySetGlobalPerspectiveLayoutMessageHandler()
        {
        }
        public static NotifySetGlobalPerspectiveLayoutMessageHandler GetInstance()
        {
            // After the first call this test fails fast without locking; on the first call the
            // locked recheck keeps simultaneous callers from building two instances.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new NotifySetGlobalPerspectiveLayoutMessageHandler();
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
