/*
 * Gives every caller the same NotifyAskSoundSwitchMessageHandler, created the first time
 * GetInstance runs.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class NotifyAskSoundSwitchMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(NotifyAskSoundSwitchMessageHandler));
        /// <summary>
        /// Null until the first GetInstance call and never reassigned after that.
        /// </summary>
        private static NotifyAskSoundSwitchMessageHandler instance;
        private static readonly object lockObject = new object();
        private NotifyAskSoundSwitchMessageHandler()
        {
        }
        public static NotifyAskSoundSwitchMessageHandler GetInstance()
        {
            // Unlocked check for the common case, then a locked recheck so two racing first calls
            // cannot each construct one.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new NotifyAskSoundSwitchMessageHandler();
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
