/*
 * Returns the same SoundSwitchResponseMessageHandler to every caller, constructing it on the first
 * GetInstance call.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class SoundSwitchResponseMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SoundSwitchResponseMessageHandler));
        private static SoundSwitchResponseMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, so outside code cannot make another.
        /// </summary>
        private SoundSwitchResponseMessageHandler()
        {
        }
        public static SoundSwitchResponseMessageHandler GetInstance()
        {
            // Locks only while instance is null, and the inner test stops two concurrent first
            // calls from both constructing.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new SoundSwitchResponseMessageHandler();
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
