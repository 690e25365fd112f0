/*
 * Supplies one lazily created NotifyAskCameraSwitchMessageHandler that all callers share.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class NotifyAskCameraSwitchMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(NotifyAskCameraSwitchMessageHandler));
        private static NotifyAskCameraSwitchMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, so creation goes only through GetInstance.
        /// </summary>
        private NotifyAskCameraSwitchMessageHandler()
        {
        }
        public static NotifyAskCameraSwitchMessageHandler GetInstance()
        {
            // The first null test avoids locking after creation; the second, under the lock, makes
            // concurrent first calls produce only one object.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new NotifyAskCameraSwitchMessageHandler();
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
