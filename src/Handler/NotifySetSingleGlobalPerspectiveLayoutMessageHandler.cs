/*
 * Maintains a single NotifySetSingleGlobalPerspectiveLayoutMessageHandler for the whole process,
 * created the first time GetInstance is called.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using log4net;
using Newtonsoft.Json;
using System;

namespace lansaTor.Handler
{
    public class NotifySetSingleGlobalPerspectiveLayoutMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(NotifySetSingleGlobalPerspectiveLayoutMessageHandler));
        private static NotifySetSingleGlobalPerspectiveLayoutMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Construction is private, so the singleton cannot be bypassed from outside.
        /// </summary>
        private NotifySetSingleGlobalPerspectiveLayoutMessageHandler()
        {
        }
        public static NotifySetSingleGlobalPerspectiveLayoutMessageHandler GetInstance()
        {
            // Double-checked locking: the lock is paid only until instance exists, and the second
            // null test under the lock prevents two objects when threads race.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new NotifySetSingleGlobalPerspectiveLayoutMessageHandler();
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
