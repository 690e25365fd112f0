/*
 * Keeps one ResponseAllSoundMuteMessageHandler, created on first request and returned by every
 * GetInstance call.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class ResponseAllSoundMuteMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ResponseAllSoundMuteMessageHandler));
        private static ResponseAllSoundMuteMessageHandler instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, so GetInstance governs creation.
        /// </summary>
        private ResponseAllSoundMuteMessageHandler()
        {
        }
        public static ResponseAllSoundMuteMessageHandler GetInstance()
        {
            // No lock after the first creation; the check repeated under the lock stops two
            // threads that both saw null from each constructing.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new ResponseAllSoundMuteMessageHandler();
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
