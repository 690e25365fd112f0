/*
 * Defines a fixed set of error codes, each with a numeric Code and a Chinese Description. Because
 * the constructor is private, the static fields below are the only instances, and callers can
 * compare them by reference. The values fall into groups: 0 and -1 for plain success and failure,
 * 1000xx for service connection and meeting-state errors, and 2000xx for the reasons a user leaves
 * a meeting or room.
 */
namespace lansaTor.Utils
{
    /// <summary>
    /// 错误码
    /// </summary>
    public class ErrorCode
    {
        /// <summary>
        /// Both properties have private setters, so Code and Description cannot change after
        /// construction.
        /// </summary>
        public int Code { get; private set; }
        public string Description { get; private set; }

        /// <summary>
        /// New codes can only be added as static fields inside this class.
        /// </summary>
        private ErrorCode(int code, string description)
        {
            Code = code;
            Description = description;
        }

        /// <summary>
        /// Success is the only code equal to zero, and Failure is the only negative one.
        /// </summary>
        public static readonly ErrorCode Success = new ErrorCode(0, "成功");
        public static readonly ErrorCode Failure = new ErrorCode(-1, "失败");
        /// <summary>
        /// These first two report lost connections to the video and RTC services.
        /// </summary>
        public static readonly ErrorCode VideoServiceConnectionException = new ErrorCode(100001, "视频服务连接异常");
        public static readonly ErrorCode RtcServiceConnectionException = new ErrorCode(100002, "RTC服务连接异常");
        /// <summary>
        /// These are meeting-state errors. Their numbers are not consecutive, unlike the leave
        /// reasons below.
        /// </summary>
        public static readonly ErrorCode MeetingEnded = new ErrorCode(100258, "会议已结束");
        public static readonly ErrorCode MeetingNotStarted = new ErrorCode(100204, "会议未开始");
        public static readonly ErrorCode UserSessionExpired = new ErrorCode(100259, "用户session已失效");
        /// <summary>
        /// The leave reasons are numbered consecutively from 200001 to 200022. A new reason would
        /// take the next free number, 200023.
        /// </summary>
        public static readonly ErrorCode LeaveMeeting = new ErrorCode(200001, "主动离开会议");
        public static readonly ErrorCode KickedFromMeeting = new ErrorCode(200002, "被主持人踢出会议");
        public static readonly ErrorCode HostEndedMeeting = new ErrorCode(200003, "主持人结束了会议");
        public static readonly ErrorCode AbnormalLeaveMeeting = new ErrorCode(200004, "服务异常离会");
        public static readonly ErrorCode AccountLoggedInElsewhere = new ErrorCode(200005, "您已在其他设备登录");
        public static readonly ErrorCode EndMeeting = new ErrorCode(200006, "主动结束会议");
        public static readonly ErrorCode CountdownEndMeeting = new ErrorCode(200007, "会议倒计时结束会议");
        public static readonly ErrorCode CancelReconnectRtcEndMeeting = new ErrorCode(200008, "取消重连rtc服务结束会议");
        public static readonly ErrorCode TriggerSensitiveWordsEndMeeting = new ErrorCode(200009, "账号被封禁或触发敏感词结束会议");
        public static readonly ErrorCode UserQuitMeeting = new ErrorCode(200010, "主动调用exitRoom退房");
        public static readonly ErrorCode BeKickedByServer = new ErrorCode(200011, "被服务器踢出当前房间");
        public static readonly ErrorCode RoomHasBeenDisbanded = new ErrorCode(200012, "当前房间整个被解散");
        public static readonly ErrorCode RepeatLogin = new ErrorCode(200013, "重复登录，被其它新登录的客户端挤出");

        /// <summary>
        /// This is the catch-all leave reason for exits that no other code covers.
        /// </summary>
        public static readonly ErrorCode OtherReasonQuitRoom = new ErrorCode(200014, "其他原因退出会议");

        public static readonly ErrorCode CreateRoomError = new ErrorCode(200015, "创建会议失败");

        /// <summary>
        /// This code is used when an end-meeting instruction comes from Electron rather than from
        /// the user.
        /// </summary>
        public static readonly ErrorCode ElectronEndMeeting = new ErrorCode(200016, "收到Electron结束会议指令");

        public static readonly ErrorCode RecoveryEndMeeting = new ErrorCode(200017, "飞讯反复重连主动退出会议");
        public static readonly ErrorCode LeaveWaitingRoom = new ErrorCode(200018, "主动离开了等候室");
        public static readonly ErrorCode RemoveFromWaitingRoom = new ErrorCode(200019, "从等候室移除了");
        /// <summary>
        /// Codes 200020 to 200022 cover leaving after a failed entry, after the system suspends and
        /// after a system logoff.
        /// </summary>
        public static readonly ErrorCode LeaveEnterRoomFail = new ErrorCode(200020, "飞讯入会失败后离会");
        public static readonly ErrorCode LeaveSystemSuspend = new ErrorCode(200021, "系统休眠后离开会议");
        public static readonly ErrorCode LeaveSystemSessionLogoff = new ErrorCode(200022, "系统退出登陆后离开会议");

    }
}
