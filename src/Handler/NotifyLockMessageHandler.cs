/*
 * Applies a meeting lock on/off notification: it reads the switch status and operator id from the
 * message's dynamic data, updates the global meeting lock flag, and raises a top-tip event. A
 * single shared instance is created lazily behind a lock.
 */
using lansaTor.Controllers;
using log4net.Config;
using Microsoft.CSharp.RuntimeBinder;
using System;

namespace lansaTor.Handler
{
    public class NotifyLockMessageHandler : IMessageHandler
    {
        /// <summary>
        /// 同步锁
        /// </summary>
        private static readonly object LockObject = new object();
        /// <summary>
        /// 实例成员
        /// </summary>
        private static NotifyLockMessageHandler _instance = null;
        /// <summary>
        /// 初始化实例
        /// </summary>
        private NotifyLockMessageHandler() { }
        /// <summary>
        /// 获取实例
        /// </summary>
        /// <returns></returns>
        public static NotifyLockMessageHandler GetInstance()
        {
            if (_instance == null)
            {
                lock (LockObject)
                {
                    // Second check inside the lock keeps two threads that both passed the first
                    // check from each creating an instance.
                    if (_instance == null)
                    {
                        _instance = new NotifyLockMessageHandler();
                    }
                }
            }
            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            // Throws InvalidCastException if the argument is not a MessageEventArgs.
            MessageEventArgs ev = (MessageEventArgs)eventArgs;

            dynamic message = ev.data;
            // Any status other than exactly "on", including null, is treated as unlocked both here
            // and in the branch below.
            string status = message["switchStatus"];
            string aid = message["operatorAid"];
            GlobalMeetingInfo.Meeting.IsLock = status == "on";
            if (status == "on")
            {
                // Comparing the operator id with the local account picks a message about the
                // user's own action or one naming the host.
                InternalEvents.TriggerMainWindowTopTipChanged(aid == GlobalMeetingInfo.LocalAccountId ? "已开启会议锁定" : "主持人已开启会议锁定",3, 0);
            }
            else
            {
                InternalEvents.TriggerMainWindowTopTipChanged(aid == GlobalMeetingInfo.LocalAccountId ? "已解除会议锁定" : "主持人已解除会议锁定",3, 0);
            }
        }
    }
}
