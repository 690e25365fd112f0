/*
 * Records the arrival time of each pong reply through NetworkQualityUtil; the message payload is
 * never read.
 */
using System;
using lansaTor.Common.Utils;
using lansaTor.Controllers;

namespace lansaTor.Handler
{
    public class PongMessageHandler : IMessageHandler
    {
        private static PongMessageHandler _instance;
        private static readonly object LockObject = new();

        private PongMessageHandler()
        {
        }

        /// <summary>
        /// The unlocked check skips the lock once an instance exists, and the check inside the lock
        /// stops two racing first callers from each building one.
        /// </summary>
        public static PongMessageHandler GetInstance()
        {
            if (_instance != null) return _instance;
            lock (LockObject)
            {
                if (_instance == null) _instance = new PongMessageHandler();
            }

            return _instance;
        }

        //表示接收到对端发来的报文
        public void ProcessMessage(EventArgs eventArgs)
        {
            NetworkQualityUtil.RecordTimestampPong();
        }
    }
}
