/*
 * Turns an attendee-joined message into an Attendee and stores it in the current meeting. Fields
 * whose payload keys differ from the model's property names are copied by hand after
 * deserializing. If the attendee came from the waiting room and this client is host, it asks for
 * the waiting-room list again and raises an internal event.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.Models;
using log4net;
using Newtonsoft.Json.Linq;
using System;

namespace lansaTor.Handler
{
    public class JoinMeetingMessageHandler : IMessageHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(JoinMeetingMessageHandler));

        private static JoinMeetingMessageHandler _instance;

        private static readonly object LockObject = new object();

        private JoinMeetingMessageHandler()
        {
        }

        public static JoinMeetingMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }

            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new JoinMeetingMessageHandler();
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var args = (MessageEventArgs)eventArgs;
            dynamic data = args.data;
            // ToObject fills only properties whose names match payload keys. The assignments below
            // cover keys with other names, such as aid, isApp and isInitiator.
            Attendee attendee = ((JObject)data).ToObject<Attendee>();
            string accountId = data["aid"];
            attendee!.accountId = accountId;
            attendee.app = data["isApp"];
            attendee.initiator = data["isInitiator"];
            attendee.ownCameraForbid = data["isOwnCameraForbid"];
            attendee.ownSoundForbid = data["isOwnSoundForbid"];
            // If the key is missing, the indexer yields null, so the value falls back to false.
            attendee.focusVideoStatus = (data["focusVideoStatus"] ?? false);
            // A failure in the waiting-room step is only logged, so the attendee is still added
            // below.
            try
            {
                // A missing flag counts as false. Only the host refreshes the waiting room, with
                // scene 3.
                if ((bool)(data["joinFromWaitingRoom"] ?? false) && GlobalMeetingInfo.IsHost())
                {
                    CommandController.SendCommand(new CommandArgs
                    {
                        command = "QUERY_WAITING_ROOM",
                        data = new
                        {
                            scene = 3
                        }
                    }, ignoreError: false);
                    InternalEvents.TriggerJoinFromWaitingRoom(attendee.accountId);
                }
            }
            catch (Exception ex)
            {
                Log.Debug($"attendee join meeting error：{ex}");
            }

            // A repeated join for the same attendee updates the stored entry rather than adding a
            // second one.
            GlobalMeetingInfo.Meeting.AddOrUpdateAttendee(attendee);
            Log.Debug("attendee join meeting success,attendee:" + attendee.ToJson());
        }
    }
}
