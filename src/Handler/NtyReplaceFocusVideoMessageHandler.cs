/*
 * Handles a notice that the all-member focus video moved to another user: it switches off the
 * previous focus user, stores the new one, builds a top tip naming the new user and then switches
 * that user on. The tip is addressed to the local user when the ids match; otherwise it quotes the
 * attendee's name, shortened when longer than 16 characters. Errors anywhere are caught and
 * logged.
 */
using System;
using Newtonsoft.Json;
using log4net;
using lansaTor.Models;
using lansaTor.Common.Utils;
using lansaTor.Controllers;

namespace lansaTor.Handler
{
    public class NtyReplaceFocusVideoMessageHandler : IMessageHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NtyReplaceFocusVideoMessageHandler));
        private static readonly object LockObject = new object();
        private static NtyReplaceFocusVideoMessageHandler _instance = null;
        private NtyReplaceFocusVideoMessageHandler()
        {
        }

        public static NtyReplaceFocusVideoMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }
            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new NtyReplaceFocusVideoMessageHandler();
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
                // This must run before the assignment below, because FocusUser still holds the
                // previous user here and is overwritten next.
                InternalEvents.TriggerFocusVideoChanged(GlobalMeetingInfo.Meeting.FocusUser, false);
                GlobalMeetingInfo.Meeting.FocusUser = focusUserId;
                String textTipContent = null;
                if (focusUserId == GlobalMeetingInfo.LocalAccountId)
                {
                    textTipContent = "您已被设为全员焦点视频";
                }
                else
                {
                    // If no attendee has this id, no tip is shown, but the focus-on signal below
                    // still fires.
                    Attendee attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(focusUserId);
                    if (attendee != null)
                    {
                        string displayName = attendee.name;
                        // E.g. a 20-character name keeps its first 16 characters plus "...",
                        // giving 19; a name of 16 characters or fewer is used whole.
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
                Log.Error("替换焦点视频逻辑执行异常，ex:" + ex.Message, ex);
            }
        }
    }
}
