/*
 * Lazily creates one SoundSwitchMessageHandler and shares it through GetInstance.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class SoundSwitchMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SoundSwitchMessageHandler));
        private static SoundSwitchMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, so GetInstance alone creates the object.
        /// </summary>
        private SoundSwitchMessageHandler()
        {
        }
        public static SoundSwitchMessageHandler GetInstance()
        {
            // Unlocked after creation; the recheck under the lock keeps racing first calls to one
            // instance.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new SoundSwitchMessageHandler();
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
