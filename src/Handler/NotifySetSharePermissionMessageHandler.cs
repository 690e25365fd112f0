/*
 * Sets the meeting's share permission flag from the sharePermissionStatus text in a notification.
 * The handler is a single lazily created instance with no state of its own.
 */
using System;
using lansaTor.Common.Utils;
using lansaTor.Controllers;

namespace lansaTor.Handler
{
    /// <summary>
    /// 发起共享权限
    /// </summary>
    public class NotifySetSharePermissionMessageHandler : IMessageHandler
    {
        private static NotifySetSharePermissionMessageHandler _instance;
        private static readonly object LockObject = new object();

        private NotifySetSharePermissionMessageHandler()
        {
        }

        /// <summary>
        /// Checks without a lock first, then locks and checks again, so only one instance is ever
        /// built.
        /// </summary>
        public static NotifySetSharePermissionMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }

            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new NotifySetSharePermissionMessageHandler();
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var tempEventArgs = (MessageEventArgs) eventArgs;
            var sharePermissionStatus = (string) tempEventArgs.data["sharePermissionStatus"];
            // Only the exact, case-sensitive text "on" gives true. Any other value, such as "On",
            // "off" or null, gives false, and nothing throws for these.
            GlobalMeetingInfo.Meeting.SharePermission = sharePermissionStatus == "on";
        }
    }
}
