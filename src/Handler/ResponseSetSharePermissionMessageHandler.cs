/*
 * Shares one lazily built ResponseSetSharePermissionMessageHandler through GetInstance, reused for
 * every later call.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class ResponseSetSharePermissionMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ResponseSetSharePermissionMessageHandler));
        /// <summary>
        /// Holds the one instance once it exists and is not reset afterwards.
        /// </summary>
        private static ResponseSetSharePermissionMessageHandler instance;
        private static readonly object lockObject = new object();
        private ResponseSetSharePermissionMessageHandler()
        {
        }
        public static ResponseSetSharePermissionMessageHandler GetInstance()
        {
            // The lock is used only until instance is set, and rechecking inside it stops two
            // first callers from both constructing.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new ResponseSetSharePermissionMessageHandler();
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
