/*
 * Applies a meeting-info notification to the shared GlobalMeetingInfo.Meeting object by copying
 * each field from the event's JSON data. It then reacts to what changed: it triggers an all-mute,
 * switches the focus video and shows a top tip through InternalEvents. It finishes by sending a
 * QUERY_MEETING_TIME command. One shared handler instance is handed out by GetInstance.
 */
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.Models;


namespace lansaTor.Handler;

public class NotifyMeetingInfoMessageHandler : IMessageHandler
{
    /// <summary>
    /// 日志对象
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(NotifyMeetingInfoMessageHandler));

    /// <summary>
    /// Created lazily by GetInstance; the first check reads it without taking the lock.
    /// </summary>
    private static NotifyMeetingInfoMessageHandler _instance;

    /// <summary>
    /// 单例获取对象
    /// </summary>
    /// <returns></returns>
    public static NotifyMeetingInfoMessageHandler GetInstance()
    {
        // Double-checked locking: the fast path skips the lock once created, and the ??= inside
        // the lock stops two racing threads from each creating an instance.
        if (_instance != null) return _instance;

        lock (LockObject)
        {
            _instance ??= new NotifyMeetingInfoMessageHandler();
        }

        return _instance;
    }

    private static readonly object LockObject = new();

    public void ProcessMessage(EventArgs eventArgs)
    {
        // Throws InvalidCastException if the arguments are not MessageEventArgs.
        var eventData = (MessageEventArgs)eventArgs;
        Log.Debug("OnNotifyMeetingInfoEventReceived param :" + eventData.ToJson());
        var meeting = GlobalMeetingInfo.Meeting;
        meeting.Title = eventData.data["title"];
        meeting.AllSoundOff = eventData.data["allSoundOff"];
        meeting.AllowSelfRelieve = eventData.data["allowSelfRelieve"];
        meeting.AllowTranscribe = eventData.data["allowTranscribe"];
        // Kept local instead of written to the meeting so it can be compared with the stored
        // timestamp below; a missing value becomes 0.
        long allSoundOffTime = eventData.data["allSoundOffTime"] ?? 0L;
        meeting.ChatRange = eventData.data["chatRange"];
        // The as-cast yields null when the value is absent or not a JSON array, so the list
        // becomes null instead of throwing.
        meeting.GlobalPerspectiveUserIds = (eventData.data["globalPerspectiveUserIds"] as JArray)?.ToObject<List<long>>();
        meeting.SpecifyMemberUserIds = (eventData.data["specifyMemberUserIds"] as JArray)?.ToObject<List<long>>();
        meeting.VideoScreenUserIds = (eventData.data["videoScreenUserIds"] as JArray)?.ToObject<List<long>>();
        meeting.FocusUserIds = (eventData.data["focusUserIds"] as JArray)?.ToObject<List<string>>();
        meeting.IsLock = eventData.data["lock"];
        meeting.StartTime = eventData.data["startTime"];
        meeting.Initiator = eventData.data["initiator"];
        meeting.ShareRange = eventData.data["shareRange"];
        meeting.Creator = eventData.data["creator"];
        meeting.AccountFeeType = eventData.data["feeType"];
        meeting.ConfigMeetingRemindTime = eventData.data["meetingRemindTime"];
        meeting.ConfigMeetingLimitTime = eventData.data["meetingLimitTime"];
        meeting.WaitingRoom = eventData.data["waitingRoom"] ?? false;

        meeting.AttendeeSubtitlesStatus = eventData.data["attendeeSubtitlesStatus"] ?? false;

        meeting.TrialRemainingTime = eventData.data["trialRemainingTime"] ?? 0;
        Log.Debug($"[CaptionTrail Debug] Trail Remain time is {eventData.data["trialRemainingTime"] ?? 0}");
        // A missing trial time counts as 0 and so marks the timeout as already informed; this path
        // only ever sets the flag to true.
        if(GlobalMeetingInfo.Meeting.TrialRemainingTime <= 0)
        {
            Log.Debug("[CaptionTrail Debug]Trail Remain time is 0,regard this state as have been informed trial time out");
            GlobalMeetingInfo.Meeting.InformTrialTimeout = true;
        }
        // Attendees must be set before the focus handling below, because the attendee name lookup
        // reads this list.
        meeting.SetAttendees((eventData.data["attendeeList"] as JArray)?.ToObject<List<Attendee>>());

        // Mutes only non-hosts, and only for a newer timestamp: with 1000 stored, a repeated 1000
        // does nothing, while 2000 stores 2000 and mutes once.
        if (GlobalMeetingInfo.Meeting.AllSoundOff && !GlobalMeetingInfo.IsHost()
                                                  && allSoundOffTime > GlobalMeetingInfo.Meeting.AllSoundOffTime)
        {
            // 非主持人关闭音频通信时，全体静音
            GlobalMeetingInfo.Meeting.AllSoundOffTime = allSoundOffTime;
            InternalEvents.TriggerAllMute("0");
        }

        // 处理焦点视频
        if (GlobalMeetingInfo.Meeting.FocusUserIds is {Count: > 0})
        {
            // Only the first focus id is used, and nothing fires unless it differs from the
            // current focus user.
            if (GlobalMeetingInfo.Meeting.FocusUser !=
                GlobalMeetingInfo.Meeting.FocusUserIds[0])
            {
                if (!string.IsNullOrEmpty(GlobalMeetingInfo.Meeting.FocusUser))
                {
                    // The previous focus user is deactivated before the new one is recorded.
                    InternalEvents.TriggerFocusVideoChanged(GlobalMeetingInfo.Meeting.FocusUser, false);
                }

                GlobalMeetingInfo.Meeting.FocusUser = GlobalMeetingInfo.Meeting.FocusUserIds[0];

                string topTip = null;
                // 表示自己被设为焦点视频了
                if (GlobalMeetingInfo.Meeting.FocusUserIds[0] == GlobalMeetingInfo.LocalAccountId)
                {
                    topTip = "您已被设为全员焦点视频";
                }
                else
                {
                    var attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.Meeting
                        .FocusUserIds[0]);
                    if (attendee != null)
                    {
                        var name = attendee.name;
                        // Long names are cut for the tip, e.g. a 20-character name becomes its
                        // first 16 characters plus "...".
                        if (name.Length > 16)
                        {
                            name = name.Substring(0, 16) + "...";
                        }

                        topTip = "\"" + name +
                                 "\"已被设为全员焦点视频";
                    }
                    else
                    {
                        // No tip is shown when the focus user is not in the attendee list, but the
                        // focus event below still fires.
                        Log.Debug("焦点视频用户：" + GlobalMeetingInfo.Meeting.FocusUserIds[0] +
                                  " 还未入会");
                    }
                }

                if (topTip != null)
                {
                    // 展示topTip
                    InternalEvents.TriggerMainWindowTopTipChanged(topTip, 3, 0);
                }

                // 让该发言人处于激活状态
                InternalEvents.TriggerFocusVideoChanged(GlobalMeetingInfo.Meeting.FocusUserIds[0], true);
            }
        }
        else
        {
            // 讲话位置返回为空
            // 非空则说明焦点视频位置从有人变到无人了，需激活之前的讲话人
            // 设置为空
            if (!string.IsNullOrEmpty(GlobalMeetingInfo.Meeting.FocusUser))
            {
                // The old id is saved before clearing so the deactivation event receives it.
                var user = GlobalMeetingInfo.Meeting.FocusUser;
                GlobalMeetingInfo.Meeting.FocusUser = "";

                InternalEvents.TriggerFocusVideoChanged(user, false);
            }
        }

        // Runs after every notification, whichever focus branch was taken.
        CommandController.SendCommand(new CommandArgs
        {
            command = "QUERY_MEETING_TIME"
        }, false);
    }
}
