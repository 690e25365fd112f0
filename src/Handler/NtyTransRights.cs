/*
 * Handles a notification that caption rights were purchased. It marks the meeting as holding
 * translation rights, raises the purchased-caption-rights event, then refreshes account info.
 */
using System;
using lansaTor.Controllers;
using log4net;

namespace lansaTor.Handler
{
    internal class NtyTransRights : IMessageHandler
    {
        private static NtyTransRights _instance;
        private static readonly object LockObject = new();
        private static readonly ILog Log = LogManager.GetLogger(typeof(NtySwitchSubtitles));

        public static NtyTransRights GetInstance()
        {
            if (_instance != null) return _instance;
            lock (LockObject)
            {
                if (_instance == null) _instance = new NtyTransRights();
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            Log.Debug("[Purchase Caption Rights]Received caption rights purchase message");
            
            // The flag is set before the event fires, so handlers of that event already see
            // HasTransRights as true.
            GlobalMeetingInfo.Meeting.HasTransRights = true;
            InternalEvents.TriggerPurchasedCaptionRights();
            //重新调用一次获取用户信息接口
            GlobalMeetingInfo.UpdateAccountInfo();
        }
    }
}
