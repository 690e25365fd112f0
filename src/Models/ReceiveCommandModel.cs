/*
 * Lists the command names received from the other side and maps a received string back to its
 * member. Matching uses the exact, case-sensitive member name. An unknown string is logged at info
 * level and becomes NONE instead of throwing.
 */
using log4net;
using System;

namespace lansaTor.Models
{
    /// <summary>
    /// 主持人命令
    /// </summary>
    public enum ReceiveCommandEnum
    {
        VERIFY_CODE,
        LEAVE_MEETING,
        END_MEETING,
        ROLE_CHANGED,
        NAME_CHANGED,
        VOLUME_INDICATION,
        UPDATE_UI_LANGUAGE,
        USER_VIDEO_STATUSCHANGE,
        /// <summary>
        /// 共享屏幕
        /// </summary>
        SHARE_DESKTOP,
        /// <summary>
        /// 进入直播会议
        /// </summary>
        JOIN_SERVER_MEETING,
        /// <summary>
        /// 停止直播会议
        /// </summary>
        STOP_SERVER_MEETING,
        LOCK_INVITE_OPEN,
        LOCK_CHAT_SHOW,
        LOCK_SCREEN_SHARE_OPEN,
        LOCK_SOUND_OPEN,
        LOCK_VIDEO_OPEN,
        UPLOAD_MEETING_INFO,
        /// <summary>
        /// 初始化服务器列表
        /// </summary>
        INIT_SERVER_LIST,
        /// <summary>
        /// step推送选择中的打开摄像头URL emptyurl 为关闭摄像头
        /// </summary>
        SELECT_CAMERA_URL,
        /// <summary>
        /// step推送配置文件
        /// </summary>
        STEP_PUSH_CONFIG,
        //step推送服务器端返回结果
        RTMP_PUSH_RESULT,
        SHOW_SUBTITLE,
        //原文
        SHOW_MSG,
        CAMERA_SETTING,
        //画面共享-step推送配置文件
        HDMI_SHARE_CONFIG,
        //画面共享-服务端返回结果
        HDMI_SHARE_RESULT,
        //停止step推流
        STOP_PUSH_STREAM,
        CHANGE_LANGUAGE,
        /// <summary>
        /// NONE is the fallback that GetEnumValue returns for unknown strings, so it has to stay a
        /// member.
        /// </summary>
        NONE
    }

    public static class ReceiveCommandEnumHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ReceiveCommandEnumHelper));
        /// <summary>
        /// Enumerates all members on each call and compares each one's ToString with the input, so
        /// the literal string "NONE" also maps to NONE. A null input matches no member and falls
        /// through to NONE.
        /// </summary>
        public static ReceiveCommandEnum GetEnumValue(string commandString)
        {
            foreach (ReceiveCommandEnum e in Enum.GetValues(typeof(ReceiveCommandEnum)))
            {
                if (e.ToString() == commandString)
                {
                    return e;
                }
            }
            Log.Info("Invalid command string." + commandString);
            return ReceiveCommandEnum.NONE;
        }
    }
}
