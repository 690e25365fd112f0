/*
 * Applies the outcome of an attendee rename carried in a message's data, by updating the
 * attendee's name in the meeting and showing a tip at the top of the main window. There are three
 * outcomes. A failed content review puts back the original name. A successful change shows a tip
 * that depends on whether the local user made the change or was renamed. An unsuccessful result
 * only shows the notice.
 */
using lansaTor.Controllers;
using log4net;
using System;

namespace lansaTor.Handler
{
    public class ChangeNameMessageHandler : IMessageHandler
    {
        private static ChangeNameMessageHandler _instance;
        private static readonly ILog Log = LogManager.GetLogger(typeof(ChangeNameMessageHandler));
        private static readonly object LockObject = new object();
        private ChangeNameMessageHandler()
        {
        }

        public static ChangeNameMessageHandler GetInstance()
        {
            if (_instance != null) return _instance;
            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new ChangeNameMessageHandler();
                }
            }
            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            MessageEventArgs messageEvent = (MessageEventArgs)eventArgs;
            // Each token is turned into a string or a bool by Json.NET's conversions.
            string accountId = messageEvent.data["accountId"];
            string modifierId = messageEvent.data["modifierId"];
            string name = messageEvent.data["name"];
            string originalName = messageEvent.data["originalName"];

            string examine = messageEvent.data["examine"];
            bool result = messageEvent.data["result"];
            // An examine value of "1" comes before result: this path returns before result is
            // looked at.
            if ("1".Equals(examine))
            {
                Log.Info("Failed ugc review,accountId:" + accountId + ",name:" + name);
                // The original name is written back to the attendee list before the
                // content-review notice is shown.
                GlobalMeetingInfo.Meeting.SetAttendeeNameSync(accountId, originalName);
                InternalEvents.TriggerMainWindowTopTipChanged("您输入的内容包含敏感成分，请重新输入", 3, 0);
                return;

            }
            else
            {
                if (result)
                {
                    // When the name is unchanged, nothing is updated and no tip is shown.
                    if (!name.Equals(originalName))
                    {
                        GlobalMeetingInfo.Meeting.SetAttendeeNameSync(accountId, name);
                        // The modifier check comes first, so users who rename themselves get the
                        // success tip rather than the renamed-by-host tip.
                        if (modifierId == GlobalMeetingInfo.LocalAccountId)
                        {
                            // 修改名称成功
                            InternalEvents.TriggerMainWindowTopTipChanged("修改名称成功", 3, 0);
                        }
                        else if (accountId == GlobalMeetingInfo.LocalAccountId)
                        {
                            // 您已被主持人改名为%s"
                            string showName = name;
                            // Names longer than 13 characters are cut short: a 20-character name
                            // shows its first 13 characters followed by "...".
                            if (showName.Length > 13)
                            {
                                showName = showName.Substring(0, 13) + "...";
                            }
                            InternalEvents.TriggerMainWindowTopTipChanged("您已被主持人改名为\"" + showName + "\"", 3, 0);
                        }
                    }
                }
                else
                {
                    // 您输入的内容包含敏感成分，请重新输入
                    InternalEvents.TriggerMainWindowTopTipChanged("您输入的内容包含敏感成分，请重新输入", 3, 0);
                }
            }

        }

    }
}
