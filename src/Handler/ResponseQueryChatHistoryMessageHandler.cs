/*
 * Turns a chat-history reply into chat messages for display. It deserializes msgList, drops null
 * or empty entries, and gives each kept message its sender's header color. It then stores the list
 * in the global chat messages and raises a broadcast event carrying the same list.
 */
using System;
using System.Collections.Generic;
using lansaTor.Controllers;
using lansaTor.Utils;
using log4net;

namespace lansaTor.Handler
{
    public class ResponseQueryChatHistoryMessageHandler : IMessageHandler
    {
        private static ResponseQueryChatHistoryMessageHandler _instance;
        private static readonly object LockObject = new();
        private static readonly ILog Log = LogManager.GetLogger(typeof(ResponseQueryChatHistoryMessageHandler));

        private ResponseQueryChatHistoryMessageHandler()
        {
        }

        public static ResponseQueryChatHistoryMessageHandler GetInstance()
        {
            if (_instance != null) return _instance;
            lock (LockObject)
            {
                if (_instance == null) _instance = new ResponseQueryChatHistoryMessageHandler();
            }

            return _instance;
        }


        public void ProcessMessage(EventArgs eventArgs)
        {
            MessageEventArgs e = (MessageEventArgs)eventArgs;
            // When msgList is absent the null-conditional yields null, and the whole block is
            // skipped with nothing stored and no event raised.
            List<ChatMessage> msgList = e.data["msgList"]?.ToObject<List<ChatMessage>>();
            if (msgList != null)
            {
                var chatMsgList = new List<ChatMessage>();
                foreach (var chatMsg in msgList)
                {
                    //去除空消息
                    if (chatMsg == null || string.IsNullOrEmpty( chatMsg.msg) ) continue;
                    //设置聊天消息图标颜色
                    var fromAttendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(chatMsg.fromAccountId);
                    // Senders not found by account id among the meeting's attendees get the fixed
                    // fallback color instead of their HeaderColor.
                    chatMsg.iconColor = fromAttendee == null ? "#3959E2" : fromAttendee.HeaderColor;
                    chatMsgList.Add(chatMsg);
                }
                // If every entry was filtered out, an empty list is still stored and broadcast.
                var notifyInfoBroadcastMessage = new HistoryChartMessageEventArgs(chatMsgList);
                GlobalMeetingInfo.AddToChatMessages(chatMsgList);
                MessageEvents.RaiseOnNotifyInfoBroadCastMessage(notifyInfoBroadcastMessage);
            }
        }
    }
}
