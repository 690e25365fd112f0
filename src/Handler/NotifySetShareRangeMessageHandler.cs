/*
 * Copies the integer shareRange from a notification into the meeting state, with no checks or side
 * effects beyond that field.
 */
using System;
using lansaTor.Common.Utils;
using lansaTor.Controllers;

namespace lansaTor.Handler
{
    /// <summary>
    /// 设置共享范围
    /// </summary>
    public class NotifySetShareRangeMessageHandler : IMessageHandler
    {
        private static NotifySetShareRangeMessageHandler _instance;
        private static readonly object LockObject = new object();

        private NotifySetShareRangeMessageHandler()
        {
        }

        /// <summary>
        /// Lock-free fast path, then a locked recheck, so concurrent first calls create a single
        /// handler.
        /// </summary>
        public static NotifySetShareRangeMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }

            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new NotifySetShareRangeMessageHandler();
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var tempEventArgs = (MessageEventArgs) eventArgs;
            // The value is cast straight to int and stored without any range check. A failing cast
            // throws to the caller before ShareRange is changed.
            var shareRange = (int) tempEventArgs.data["shareRange"];
            GlobalMeetingInfo.Meeting.ShareRange = shareRange;
        }
    }
}
