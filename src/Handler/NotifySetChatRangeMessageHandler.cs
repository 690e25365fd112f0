/*
 * Stores a new chat range from a notification and then refreshes the chat view's state on the UI
 * thread. The handler is a lazily created single instance, and ProcessMessage has no exception
 * handling of its own.
 */
using System;
using System.Windows;
using log4net;
using lansaTor.Common.Utils;
using lansaTor.Controllers;

namespace lansaTor.Handler
{
    /// <summary>
    /// 设置聊天范围
    /// </summary>
    public class NotifySetChatRangeMessageHandler : IMessageHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NotifySetChatRangeMessageHandler));

        private static NotifySetChatRangeMessageHandler _instance;
        private static readonly object LockObject = new object();

        private NotifySetChatRangeMessageHandler()
        {
        }

        /// <summary>
        /// Same double-checked pattern: a lock-free read first, then a locked recheck before
        /// creating the instance.
        /// </summary>
        public static NotifySetChatRangeMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }

            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new NotifySetChatRangeMessageHandler();
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var tempEventArgs = (MessageEventArgs) eventArgs;
            var chatRange = (string) tempEventArgs.data["chatRange"];
            // int.Parse turns, for example, "2" into 2. Non-numeric or null text throws, the error
            // reaches the caller, and ChatRange stays unchanged.
            GlobalMeetingInfo.Meeting.ChatRange = int.Parse(chatRange);
            Log.Debug($"success set chat range,chatRange:{GlobalMeetingInfo.Meeting.ChatRange}");

            //根据新的聊天范围设置会中聊天状态
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Dispatcher.Invoke waits for the UI thread. The range is stored first, so
                // anything read during this refresh sees the new value.
                ChatModule.ChatView.GetInstance().InitChatState();
            });
        }
    }
}
