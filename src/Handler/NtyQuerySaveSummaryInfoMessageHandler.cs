/*
 * Shares one NtyQuerySaveSummaryInfoMessageHandler across the process, created the first time
 * GetInstance is called.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class NtyQuerySaveSummaryInfoMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(NtyQuerySaveSummaryInfoMessageHandler));
        private static NtyQuerySaveSummaryInfoMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, so no second object can be made from outside.
        /// </summary>
        private NtyQuerySaveSummaryInfoMessageHandler()
        {
        }
        public static NtyQuerySaveSummaryInfoMessageHandler GetInstance()
        {
            // Fast path without a lock once set; the locked second test keeps concurrent first
            // calls from building two instances.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new NtyQuerySaveSummaryInfoMessageHandler();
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
