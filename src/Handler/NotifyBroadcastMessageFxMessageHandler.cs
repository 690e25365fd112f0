/*
 * Turns a broadcast chat notice into a ChatMessage, stores it and announces it. The message data
 * is serialized back to JSON and mapped onto ChatMessage. The sender's attendee record supplies
 * the icon colour. The message is added to the global chat list before the broadcast event is
 * raised, so listeners can already find it stored.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.Models;
using Newtonsoft.Json;
using System;
namespace lansaTor.Handler
{
    public class NotifyBroadcastMessageFxMessageHandler : IMessageHandler
    {
        private static NotifyBroadcastMessageFxMessageHandler _instance;
        private static readonly object LockObject = new object();

        private NotifyBroadcastMessageFxMessageHandler()
        {
        }

        public static NotifyBroadcastMessageFxMessageHandler GetInstance()
        {
            if (_instance == null)
            {
                lock (LockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new NotifyBroadcastMessageFxMessageHandler();
                    }
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var args = (MessageEventArgs)eventArgs;
            string json = JsonConvert.SerializeObject(args.data);
            ChatMessage chatMessage = json.ToEntity<ChatMessage>();
            Attendee attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(chatMessage.fromAccountId);
            // When fromAccountId matches no attendee, the fixed colour #3959E2 is used instead of
            // an attendee header colour.
            chatMessage.iconColor = attendee == null ? "#3959E2" : attendee.HeaderColor;
            GlobalMeetingInfo.AddToChatMessages(chatMessage);
            MessageEvents.RaiseOnNotifyInfoBroadCastMessage(new ChartMessageEventArgs(chatMessage));
        }
    }
}
