/*
 * Applies a language change from a message to the current meeting, and saves it to the config file
 * when it differs from the stored value. ProcessMessage turns the message's JObject back into
 * compact JSON text, and processMessage parses that text again and reads its "lang" field.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace lansaTor.Handler
{
    public class ChangeLangMessageHandler : IMessageHandler
    {
        private static ChangeLangMessageHandler _instance;
        private static readonly ILog Log = LogManager.GetLogger(typeof(ChangeLangMessageHandler));

        private static readonly object LockObject = new object();
        private ChangeLangMessageHandler()
        {

        }

        public static ChangeLangMessageHandler GetInstance()
        {
            if (_instance != null) return _instance;
            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new ChangeLangMessageHandler();
                }
            }
            return _instance;
        }

        /// <summary>
        /// Hands the message's data, as JSON text, on to processMessage.
        /// </summary>
        public void ProcessMessage(EventArgs eventArgs)
        {
            JObject data = ((MessageEventArgs)eventArgs).data;
            processMessage(data?.ToString(Formatting.None));
        }

        public void processMessage(string message)
        {
            Log.Debug($"ChangeLang param :{message}");
            JObject jsonObj = JsonExtends.ToEntity<JObject>(message);
            // With no active meeting, the message is only logged and parsed, and nothing is
            // stored.
            if (GlobalMeetingInfo.Meeting != null)
            {
                GlobalMeetingInfo.Meeting.Lang = (string)jsonObj["lang"];
                // A missing "lang" config entry counts as "cn". For example, a meeting language of
                // "cn" with no entry writes nothing, while "en" writes lang=en.
                if ((ConfigFileUtil.GetValueByKey("lang") ?? "cn") != GlobalMeetingInfo.Meeting.Lang)
                {
                    ConfigFileUtil.WriteConfigFile(new Dictionary<string, string>() { { "lang", GlobalMeetingInfo.Meeting.Lang } });
                }
            }

        }
    }
}
