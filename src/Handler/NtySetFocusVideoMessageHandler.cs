/*
 * Handles a notice that a user became the all-member focus video: it stores that user as the
 * meeting's focus user, shows a top tip and signals that the user's focus video is on. Unlike the
 * replace handler, it sends no off signal for any earlier focus user.
 */
using System;
using Newtonsoft.Json;
using log4net;
using lansaTor.Models;
using lansaTor.Common.Utils;
using lansaTor.Controllers;

namespace lansaTor.Handler
{
    public class NtySetFocusVideoMessageHandler : IMessageHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NtySetFocusVideoMessageHandler));
        private static readonly object LockObject = new object();
        private static NtySetFocusVideoMessageHandler _instance = null;
        private NtySetFocusVideoMessageHandler()
        {
        }

        /// <summary>
        /// The lock is taken only while the instance is still null; the inner check stops a thread
        /// that waited on the lock from building a second instance.
        /// </summary>
        public static NtySetFocusVideoMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }
            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new NtySetFocusVideoMessageHandler();
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            try
            {

                MessageEventArgs parsedEventArgs = (MessageEventArgs)eventArgs;
                Log.Debug("焦点视频:" + parsedEventArgs.ToJson<MessageEventArgs>());
                String focusUserId = parsedEventArgs.data.focusUserId;
                GlobalMeetingInfo.Meeting.FocusUser = focusUserId;
                String textTipContent = null;
                // A match with the local user gets a tip addressed to the reader; any other id is
                // looked up among attendees, and an unknown id yields no tip.
                if (focusUserId == GlobalMeetingInfo.LocalAccountId)
                {
                    textTipContent = "您已被设为全员焦点视频";
                }
                else
                {
                    Attendee attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(focusUserId);
                    if (attendee != null)
                    {
                        string displayName = attendee.name;
                        // A name over 16 characters is cut to its first 16 plus "...", so a
                        // 17-character name becomes 19 characters long.
                        if (displayName.Length > 16)
                        {
                            displayName = displayName.Substring(0, 16) + "...";
                        }
                        textTipContent = "\"" + displayName + "\"已被设为全员焦点视频";
                    }
                }
                if (textTipContent != null)
                {
                    InternalEvents.TriggerMainWindowTopTipChanged(textTipContent);
                }

                InternalEvents.TriggerFocusVideoChanged(focusUserId, true);
            }
            catch (Exception ex)
            {
                Log.Error("取消焦点视频逻辑执行异常，ex:" + ex.Message, ex);
            }
        }
    }
}
