using System;
using System.Collections.Generic;
using System.Windows;
using lansaTor.Handler;
using lansaTor.Models;
using lansaTor.TipsModule;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lansaTor.Controllers
{
    /// <summary>
    /// 服务端/Electron消息分发：RTC与Electron两个WebSocket收到的带command的消息都交给RaiseOnNotifyInfo，
    /// 先调用对应的Handler，再发布对应的事件给界面订阅者。
    /// RaiseOnNotifyInfo本身不引用WPF类型，涉及WPF的部分放在单独的方法里。
    /// </summary>
    public static class MessageEvents
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MessageEvents));

        // 保留字符串原样（不把日期样式的字符串转成DateTime）
        private static readonly JsonSerializerSettings FrameSettings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None
        };

        public static event EventHandler<MessageEventArgs> OnNotifyMeetingInfoEvent;
        public static event EventHandler<MessageEventArgs> OnNotifyLockEvent;
        public static event EventHandler<MessageEventArgs> OnMeetingStartInfoEvent;
        public static event EventHandler<MessageEventArgs> OnNotifyAskCameraSwitchEvent;
        public static event EventHandler<MessageEventArgs> OnNotifyAskSoundSwitchEvent;
        public static event EventHandler<MessageEventArgs> OnNtySwitchScreenWatermarkStatusEvent;
        public static event EventHandler<MessageEventArgs> OnRspSwitchScreenWatermarkStatusEvent;
        public static event EventHandler<MessageEventArgs> OnNtyTranscribeChangedEvent;
        public static event EventHandler<MessageEventArgs> OnNtyTranslateChangedEvent;
        public static event EventHandler<MessageEventArgs> OnHasTransDurationEvent;
        public static event EventHandler<MessageEventArgs> OnRspQueryMeetingTimeEvent;
        public static event EventHandler<string> OnChangeLangEvent;

        // 等候室
        public static event EventHandler<ResultEventArgs> OnNtyStartWaitingRoomEvent;
        public static event EventHandler<ResultEventArgs> OnNtyAllEnterRoomResponseEvent;
        public static event EventHandler<ResultEventArgs> OnNtyAllRemoveRoomResponseEvent;
        public static event EventHandler<EnterMeetEventArgs> OnNtyEnterRoomResponseEvent;
        public static event EventHandler<EnterMeetEventArgs> OnRemoveRoomResponseEvent;
        public static event EventHandler<WaitRemoveEventArgs> OnNtyEnterRoomEvent;
        public static event EventHandler<WaitRemoveEventArgs> OnNtyRemoveFromWaitingRoomEvent;
        public static event EventHandler<WaitJoinEventArgs> OnNtyAttendeeJoinWaitingRoomEvent;
        public static event EventHandler<WaitLeaveEventArgs> OnNtyAttendeeLeaveWaitingRoomEvent;
        public static event EventHandler<List<Attendee>> OnNtyAllWaitingListEvent;
        public static event EventHandler<int> OnNtyAllWaitingListCountEvent;
        public static event EventHandler<int> OnUpdateWaitingRoomBubbleCountEvent;
        /// <summary>
        /// 关闭等候室返回，参数为MessageEventArgs（订阅者读取data.result）
        /// </summary>
        public static event EventHandler OnRspCloseWaitingRoom;

        public static event EventHandler OnScreenCaptureFailed;

        /// <summary>
        /// 聊天消息（ChartMessageEventArgs）或聊天历史（HistoryChartMessageEventArgs）
        /// </summary>
        public static event EventHandler<EventArgs> OnBroadCastMessageEvent;

        /// <summary>
        /// 每条MESSAGE（转写结果）在TransResultMessageHandler处理后发布
        /// </summary>
        public static event EventHandler<TransResultMessage> OnTransResultMessageEvent;

        /// <summary>
        /// 指令 -> 处理器。MESSAGE和CHANGELANG的参数类型不同，在RaiseOnNotifyInfo里单独处理。
        /// </summary>
        private static readonly Dictionary<ReceiveCommandEnum, Func<IMessageHandler>> Handlers = new()
        {
            [ReceiveCommandEnum.NOTIFY_MEETING_INFO] = () => NotifyMeetingInfoMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_ATTENDEE_JOIN] = () => NotifyAttenteeJoinMessageHandler.GetInstance(),
            [ReceiveCommandEnum.MEETING_START_INFO] = () => MeetingStartInfoMessageHandler.GetInstance(),
            [ReceiveCommandEnum.ATTENDEE_LIST] = () => AttendeeListMessageHandler.GetInstance(),
            [ReceiveCommandEnum.PONG] = () => PongMessageHandler.GetInstance(),
            [ReceiveCommandEnum.CHANGENAME] = () => ChangeNameMessageHandler.GetInstance(),
            [ReceiveCommandEnum.SOUND_SWITCH] = () => SoundSwitchMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_ASK_CAMERA_SWITCH] = () => NotifyAskCameraSwitchMessageHandler.GetInstance(),
            [ReceiveCommandEnum.KICK] = () => KickMessageHandler.GetInstance(),
            [ReceiveCommandEnum.JOIN_MEETING] = () => JoinMeetingMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_LEAVE] = () => NotifyLeaveMessageHandler.GetInstance(),
            [ReceiveCommandEnum.LEAVE] = () => LeaveMessageHandler.GetInstance(),
            [ReceiveCommandEnum.REMOTE_LOGIN] = () => RemoteLoginMessageHandler.GetInstance(),
            [ReceiveCommandEnum.SOUND_SWITCH_RESPONSE] = () => SoundSwitchResponseMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NTY_TRANSCRIBE_CHANGED] = () => NtyTranscribeChangedMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NTY_TRANSLATE_CHANGED] = () => NtyTranslateChangedMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RSP_CHECK_SUBTITLE_STATUS] = () => RspCheckSubTitleStatusMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RSP_QUERY_MEETING_TIME] = () => RspQueryMeetingTimeMessageHandler.GetInstance(),
            [ReceiveCommandEnum.HAS_TRANS_DURATION] = () => HasTransDurationMessageHandler.GetInstance(),
            [ReceiveCommandEnum.FORCE_OCCUPY] = () => ForceOccupyMessageHandler.GetInstance(),
            [ReceiveCommandEnum.EXTEND_MEETING_TIME_TIP] = () => ExtendMeetingTimeTipMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RSP_EXTEND_MEETING_TIME] = () => RspExtendMeetingTimeMessageHandler.GetInstance(),
            [ReceiveCommandEnum.MEETING_ROOM_REMAIN_TIME] = () => MeetingRoomRemainMessageHandler.GetInstance(),
            [ReceiveCommandEnum.CHECK_SENSITIVE_RESPONSE] = () => CheckSensitiveResponseMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RSP_QUERY_MEETING_ROOM_INFO] = () => RspQueryMeetingRoomInfoMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_SET_TRANSCRIBE_LANGUAGE] = () => ResponseSetTranscribeLanguageMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NTY_SWITCH_LIVE_STREAM_STATUS] = () => NtySwitchLiveStreamStatusMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NTY_QUERY_SAVE_SUMMARY_INFO] = () => NtyQuerySaveSummaryInfoMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NTY_END_MEETING_TIP] = () => NtyEndMeetingTipMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RSP_SCREEN_WATERMARK_EFFECTIVE_USER] = () => RspScreenWatermarkEffectiveUserMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RSP_SWITCH_SCREEN_WATERMARK_STATUS] = () => RspSwitchScreenWatermarkStatusMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NTY_SWITCH_SCREEN_WATERMARK_STATUS] = () => NtySwitchScreenWatermarkStatusMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RSP_SCREEN_WATERMARK_SWITCH] = () => RspScreenWatermarkSwitchMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RSP_QUERY_OLD_VERSION_USER] = () => RspQueryOldVersionUserMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RSP_CHANGE_TMPUSERID] = () => RspChangeTmpuseridMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NTY_CHANGE_TMPUSERID] = () => NtyChangeTmpuseridMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_SWITCH_WHITEBOARD_SHARING] = () => ResponseSwitchWhiteboardSharingMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_SWITCH_WHITEBOARD_SHARING] = () => NotifySwitchWhiteboardSharingMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_SWITCH_WHITEBOARD_COLLABORATION] = () => ResponseSwitchWhiteboardCollaborationMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_SWITCH_WHITEBOARD_COLLABORATION] = () => NotifySwitchWhiteboardCollaborationMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_SET_SHARE_PERMISSION] = () => ResponseSetSharePermissionMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_SET_SHARE_PERMISSION] = () => NotifySetSharePermissionMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_SET_GLOBAL_PERSPECTIVE_LAYOUT] = () => ResponseSetGlobalPerspectiveLayoutMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_SET_GLOBAL_PERSPECTIVE_LAYOUT] = () => NotifySetGlobalPerspectiveLayoutMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_SET_SINGLE_GLOBAL_PERSPECTIVE_LAYOUT] = () => ResponseSetSingleGlobalPerspectiveLayoutMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_SET_SINGLE_GLOBAL_PERSPECTIVE_LAYOUT] = () => NotifySetSingleGlobalPerspectiveLayoutMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_QUERY_MEETING_CUSTOM_LAYOUT] = () => ResponseQueryMeetingCustomLayoutMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_ALL_SOUND_MUTE] = () => NotifyAllSoundMuteMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_ALL_SOUND_MUTE] = () => ResponseAllSoundMuteMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_CANCEL_ALL_SOUND_MUTE] = () => NotifyCancelAllSoundMuteMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_CANCEL_ALL_SOUND_MUTE] = () => ResponseCancelAllSoundMuteMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_SET_SHARE_RANGE] = () => NotifySetShareRangeMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_SET_CHAT_RANGE] = () => ResponseSetChatRangeMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_SET_CHAT_RANGE] = () => NotifySetChatRangeMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_BROADCAST_MESSAGE_FX] = () => ResponseBroadcastMessageFxMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_BROADCAST_MESSAGE_FX] = () => NotifyBroadcastMessageFxMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_QUERY_CHAT_HISTORY_MESSAGE] = () => ResponseQueryChatHistoryMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_ASK_SOUND_SWITCH] = () => NotifyAskSoundSwitchMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_LOCK] = () => NotifyLockMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_SET_ROLE] = () => ResponseSetRoleMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_ROLE_CHANGE] = () => NotifyRoleChangeMessageHandler.GetInstance(),
            [ReceiveCommandEnum.WARN_FRAUD] = () => WarnFraudMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NTY_AUDIO_WAIT_TIMEOUT] = () => NtyAudioWaitTimeoutMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NTY_AUDIO_OFFSET_LIMIT] = () => NtyAudioOffsetLimitMessageHandler.GetInstance(),
            [ReceiveCommandEnum.Request_Get_Token] = () => RequestGetTokenMessageHandler.GetInstance(),
            [ReceiveCommandEnum.Quit_Meeting] = () => QuitMeetingMessageHandler.GetInstance(),
            [ReceiveCommandEnum.Active_Meeting] = () => ActiveMeetingMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_START_WAITING_ROOM] = () => RspStartWaitingRoomMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_START_WAITING_ROOM] = () => NotifyStartWaitingRoomMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_WAITING_ROOM_ENTER_MEETING] = () => NtyEnterMeetingMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_QUERY_WAITING_ROOM] = () => NtyAllWaitingListMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_CALL_H323] = () => RspInviteHMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_ESTABLISH_FOCUS_VIDEO] = () => RspSetFocusVideoMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_ESTABLISH_FOCUS_VIDEO] = () => NtySetFocusVideoMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_UNDO_FOCUS_VIDEO] = () => RspCancelFocusVideoMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_UNDO_FOCUS_VIDEO] = () => NtyCancelFocusVideoMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_REPLACE_FOCUS_VIDEO] = () => RspReplaceFocusVideoMessageHandler.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_REPLACE_FOCUS_VIDEO] = () => NtyReplaceFocusVideoMessageHandler.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_SWITCH_SUBTITLES] = () => RspSwitchSubtitles.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_SWITCH_ATTENDEE_SUBTITLES] = () => RspAllowAttendeeOpen.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_SWITCH_ATTENDEE_SUBTITLES] = () => NtySwitchSubtitles.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_SET_SUBTITLES_LANG] = () => RspSetSubtitlesLang.GetInstance(),
            [ReceiveCommandEnum.RESPONSE_SET_SUBTITLES_TRANSLATE_LANG] = () => RspSetSubtitlesTranslateLang.GetInstance(),
            [ReceiveCommandEnum.NTY_HAS_TRANS_RIGHTS] = () => NtyTransRights.GetInstance(),
            [ReceiveCommandEnum.NOTIFY_SUBTITLES_TRIAL_END] = () => NotifySubtitlesTrailEnd.GetInstance(),
        };

        /// <summary>
        /// Handler之后发布的事件（参数为同一个MessageEventArgs）
        /// </summary>
        private static readonly Dictionary<ReceiveCommandEnum, Func<EventHandler<MessageEventArgs>>> Events = new()
        {
            [ReceiveCommandEnum.NOTIFY_MEETING_INFO] = () => OnNotifyMeetingInfoEvent,
            [ReceiveCommandEnum.NOTIFY_LOCK] = () => OnNotifyLockEvent,
            [ReceiveCommandEnum.MEETING_START_INFO] = () => OnMeetingStartInfoEvent,
            [ReceiveCommandEnum.NOTIFY_ASK_CAMERA_SWITCH] = () => OnNotifyAskCameraSwitchEvent,
            [ReceiveCommandEnum.NOTIFY_ASK_SOUND_SWITCH] = () => OnNotifyAskSoundSwitchEvent,
            [ReceiveCommandEnum.NTY_SWITCH_SCREEN_WATERMARK_STATUS] = () => OnNtySwitchScreenWatermarkStatusEvent,
            [ReceiveCommandEnum.RSP_SWITCH_SCREEN_WATERMARK_STATUS] = () => OnRspSwitchScreenWatermarkStatusEvent,
            [ReceiveCommandEnum.NTY_TRANSCRIBE_CHANGED] = () => OnNtyTranscribeChangedEvent,
            [ReceiveCommandEnum.NTY_TRANSLATE_CHANGED] = () => OnNtyTranslateChangedEvent,
            [ReceiveCommandEnum.HAS_TRANS_DURATION] = () => OnHasTransDurationEvent,
            [ReceiveCommandEnum.RSP_QUERY_MEETING_TIME] = () => OnRspQueryMeetingTimeEvent,
        };

        /// <summary>
        /// 所有服务端/Electron消息的入口：{"command":"NAME","data":{...}}。
        /// 不能解析、没有command、没有处理者的消息记录日志后丢弃，不抛异常。
        /// </summary>
        public static void RaiseOnNotifyInfo(string json)
        {
            try
            {
                JObject frame = JsonConvert.DeserializeObject<JObject>(json, FrameSettings);
                string commandName = (string)frame?["command"];
                if (string.IsNullOrEmpty(commandName))
                {
                    Log.Error($"消息没有command，丢弃：{json}");
                    return;
                }

                if (!Enum.IsDefined(typeof(ReceiveCommandEnum), commandName))
                {
                    Log.Warn($"未知指令{commandName}，丢弃：{json}");
                    return;
                }

                var command = Enum.Parse<ReceiveCommandEnum>(commandName);
                JObject data = frame["data"] as JObject;
                var args = new MessageEventArgs { command = commandName, data = data };

                switch (command)
                {
                    // 转写结果
                    case ReceiveCommandEnum.MESSAGE:
                        var transResultMessage = data.ToObject<TransResultMessage>();
                        TransResultMessageHandler.GetInstance().ProcessMessage(transResultMessage);
                        OnTransResultMessageEvent?.Invoke(null, transResultMessage);
                        return;
                    case ReceiveCommandEnum.CHANGELANG:
                        string lang = data?.ToString(Formatting.None);
                        ChangeLangMessageHandler.GetInstance().processMessage(lang);
                        OnChangeLangEvent?.Invoke(null, lang);
                        return;
                    case ReceiveCommandEnum.NOTIFY_WAIT_ROOM_ATTENDEE_JOIN:
                        OnNtyAttendeeJoinWaitingRoomEvent?.Invoke(null, data.ToObject<WaitJoinEventArgs>());
                        return;
                    case ReceiveCommandEnum.NOTIFY_QUIT_WAITING_ROOM:
                        OnNtyAttendeeLeaveWaitingRoomEvent?.Invoke(null, data.ToObject<WaitLeaveEventArgs>());
                        return;
                    case ReceiveCommandEnum.NOTIFY_REMOVE_WAITING_ROOM:
                        OnNtyRemoveFromWaitingRoomEvent?.Invoke(null, data.ToObject<WaitRemoveEventArgs>());
                        return;
                    case ReceiveCommandEnum.RESPONSE_WAITING_ROOM_ENTER_MEETING:
                        OnNtyEnterRoomResponseEvent?.Invoke(null, data.ToObject<EnterMeetEventArgs>());
                        return;
                    case ReceiveCommandEnum.RESPONSE_REMOVE_WAITING_ROOM:
                        OnRemoveRoomResponseEvent?.Invoke(null, data.ToObject<EnterMeetEventArgs>());
                        return;
                    case ReceiveCommandEnum.RESPONSE_ALL_WAITING_ROOM_ENTER_MEETING:
                        OnNtyAllEnterRoomResponseEvent?.Invoke(null, data.ToObject<ResultEventArgs>());
                        return;
                    case ReceiveCommandEnum.RESPONSE_ALL_REMOVE_WAITING_ROOM:
                        OnNtyAllRemoveRoomResponseEvent?.Invoke(null, data.ToObject<ResultEventArgs>());
                        return;
                    case ReceiveCommandEnum.RESPONSE_CLOSE_WAITING_ROOM:
                        OnRspCloseWaitingRoom?.Invoke(null, args);
                        return;
                    case ReceiveCommandEnum.NOTIFY_CLOSE_WAITING_ROOM:
                        CloseWaitingRoom();
                        return;
                }

                bool handled = false;
                if (Handlers.TryGetValue(command, out var handler))
                {
                    handler().ProcessMessage(args);
                    handled = true;
                }

                switch (command)
                {
                    // 这两个事件的参数不是MessageEventArgs
                    case ReceiveCommandEnum.NOTIFY_START_WAITING_ROOM:
                        OnNtyStartWaitingRoomEvent?.Invoke(null, data.ToObject<ResultEventArgs>());
                        return;
                    case ReceiveCommandEnum.NOTIFY_WAITING_ROOM_ENTER_MEETING:
                        OnNtyEnterRoomEvent?.Invoke(null, data.ToObject<WaitRemoveEventArgs>());
                        return;
                }

                if (Events.TryGetValue(command, out var messageEvent))
                {
                    messageEvent()?.Invoke(null, args);
                    handled = true;
                }

                if (!handled)
                {
                    Log.Warn($"指令{commandName}没有处理者，丢弃：{json}");
                }
            }
            catch (Exception ex)
            {
                Log.Error($"消息分发出错：{ex.Message}，消息：{json}", ex);
            }
        }

        /// <summary>
        /// 等候室已关闭（没有Handler类）
        /// </summary>
        private static void CloseWaitingRoom()
        {
            GlobalMeetingInfo.Meeting.WaitingRoom = false;
        }

        /// <summary>
        /// 本地参会人信息更新后重新通知会议信息订阅者（订阅者不读取data）
        /// </summary>
        public static void OnNotifyMeetingInfo()
        {
            OnNotifyMeetingInfoEvent?.Invoke(null, new MessageEventArgs());
        }

        public static void OnNotifyScreenCaptureFailed()
        {
            OnScreenCaptureFailed?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// RTC重连次数用完：弹出重连弹窗，重连按钮重新开始重连，离开按钮结束会议
        /// </summary>
        public static void OnNtyRtcConnectionLost()
        {
            Log.Info("rtc重连次数已用完，弹出重连弹窗");
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var dialog = RtcConnectFailDialog.GetInstance();
                if (dialog.IsVisible)
                {
                    return;
                }

                dialog.SetContent("服务异常", "服务连接已断开，请重新连接");
                dialog.SetTipsVisible(true);
                dialog.Owner = MainWindow.Instance();
                dialog.Topmost = true;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.Show();
            });
        }

        public static void RaiseOnNotifyInfoBroadCastMessage(EventArgs e)
        {
            OnBroadCastMessageEvent?.Invoke(null, e);
        }

        public static void RaiseOnNotifyInfoRtcConnectionStatus(bool rtcConnectionStatus)
        {
            GlobalMeetingInfo.SetRtcConnectionStatus(rtcConnectionStatus);
        }

        /// <summary>
        /// 等候室列表：人数总是通知；refreshList为false（scene 3，有人从等候室入会后的查询）时不刷新列表，
        /// 已准入但还未连上rtc的成员由OnJoinFromWaitingRoom移除。
        /// </summary>
        public static void UpdateWaitingList(List<Attendee> waitingList, bool refreshList)
        {
            if (refreshList)
            {
                OnNtyAllWaitingListEvent?.Invoke(null, waitingList);
            }

            OnNtyAllWaitingListCountEvent?.Invoke(null, waitingList.Count);
        }

        public static void UpdateWaitingRoomBubbleCount(int count)
        {
            OnUpdateWaitingRoomBubbleCountEvent?.Invoke(null, count);
        }
    }
}
