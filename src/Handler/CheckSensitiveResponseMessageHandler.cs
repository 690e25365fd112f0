/*
 * Provides one process-wide CheckSensitiveResponseMessageHandler, created on the first GetInstance
 * call and reused afterwards.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class CheckSensitiveResponseMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(CheckSensitiveResponseMessageHandler));
        /// <summary>
        /// Stays null until GetInstance first runs, and from then on it holds the same object.
        /// </summary>
        private static CheckSensitiveResponseMessageHandler instance;
        private static readonly object lockObject = new object();
        private CheckSensitiveResponseMessageHandler()
        {
        }
        public static CheckSensitiveResponseMessageHandler GetInstance()
        {
            // Once instance is set, no lock is taken; the test inside the lock keeps concurrent
            // first calls to one object.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new CheckSensitiveResponseMessageHandler();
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
