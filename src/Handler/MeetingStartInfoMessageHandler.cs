/*
 * One shared MeetingStartInfoMessageHandler, obtained through GetInstance, that writes each
 * message it receives to the log.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using log4net;
using Newtonsoft.Json;
using System;

namespace lansaTor.Handler
{
    public class MeetingStartInfoMessageHandler : IMessageHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(MeetingStartInfoMessageHandler));
        private static MeetingStartInfoMessageHandler instance;
        private static readonly object lockObject = new object();
        private MeetingStartInfoMessageHandler()
        {
        }
        public static MeetingStartInfoMessageHandler GetInstance()
        {
            // Locks only before the first object exists; the inner test prevents a duplicate when
            // threads race.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new MeetingStartInfoMessageHandler();
                    }
                }
            }
            return instance;
        }
        public void ProcessMessage(EventArgs eventArgs)
        {
            // eventArgs is rendered by ToJson with Formatting.None (no indentation) and written to
            // the Debug log; the string is built even when Debug is off.
            _log.Debug("processMessage============" + eventArgs.ToJson(Formatting.None));

        }
    }
}
