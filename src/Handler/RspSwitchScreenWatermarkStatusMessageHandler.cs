/*
 * Supplies a single RspSwitchScreenWatermarkStatusMessageHandler to the whole process, created
 * lazily under a lock when GetInstance is first called.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.Models;
using log4net;
using Newtonsoft.Json;
using System;

namespace lansaTor.Handler
{
    public class RspSwitchScreenWatermarkStatusMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(RspSwitchScreenWatermarkStatusMessageHandler));
        /// <summary>
        /// Null until GetInstance first runs, then holds the same object for every later call.
        /// </summary>
        private static RspSwitchScreenWatermarkStatusMessageHandler instance;
        private static readonly object lockObject = new object();
        private RspSwitchScreenWatermarkStatusMessageHandler()
        {
        }
        public static RspSwitchScreenWatermarkStatusMessageHandler GetInstance()
        {
            // Once instance exists the lock is skipped; otherwise the test is repeated inside the
            // lock, so two threads arriving together on the first call cannot each create one.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new RspSwitchScreenWatermarkStatusMessageHandler();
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
