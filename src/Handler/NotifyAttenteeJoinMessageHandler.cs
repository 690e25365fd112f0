/*
 * Shares a single NotifyAttenteeJoinMessageHandler, created on first use by GetInstance.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using log4net;
using Newtonsoft.Json;
using System;

namespace lansaTor.Handler
{
    public class NotifyAttenteeJoinMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(MeetingStartInfoMessageHandler));
        private static NotifyAttenteeJoinMessageHandler instance;
        private static readonly object lockObject = new object();
        private NotifyAttenteeJoinMessageHandler()
        {
        }
        public static NotifyAttenteeJoinMessageHandler GetInstance()
        {
            // No lock once the object exists, and the recheck inside the lock stops a second
            // construction.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new NotifyAttenteeJoinMessageHandler();
                    }
                }
            }
            return instance;
        }
        public void ProcessMessage(EventArgs eventArgs)
        {
            // The cast throws InvalidCastException when eventArgs is not a MessageEventArgs.
            MessageEventArgs messageEventArgs = (MessageEventArgs)eventArgs;
        }
    }
}
