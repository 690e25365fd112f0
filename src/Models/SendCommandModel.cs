/*
 * Lists the command names this client sends and converts a string back to its member by exact,
 * case-sensitive name. Unlike the receive-side helper, an unknown string is logged as an error and
 * throws ArgumentException, so callers must pass only names that exist here.
 */
using log4net;
using System;

namespace lansaTor.Models
{
    /// <summary>
    /// GetEnumValue matches the member names themselves, so renaming or removing a member changes
    /// which strings are accepted, and callers sending the old name will then get an exception.
    /// </summary>
    public enum SendCommandEnum
    {
        //原文
        SHOW_MSG,
        //翻译
        SHOW_SUBTITLE,
        //字幕标语
        SHOW_SLOGAN,
        //进入会议
        JOIN_MEETING,
        //离开会议
        LEAVE_MEETING,
        //升级会议
        UPDATE_MEETING_TYPE,
        //结束会议
        END_MEETING,
        //改名
        CHANGE_NAME,
        //禁言
        ADD_TO_BLACK_LIST,
        //授权
        AUTHORIZE_ROLE,
        //禁摄像头或者开启摄像头
        FORBID_CAMERA,
        //静音或者取消静音
        FORBID_SOUND,
        //共享屏幕
        SHARE_DESKTOP,
        //播报音量
        REPORT_VOICE_LEVEL,
        //网页共享
        SHARE_WEB_PAGE,
        //向后台报告计数器：每x秒（以10秒为例）汇报10秒内针对每一个事件发生的情况，如标语、字幕；未来会增加遥控器、实时会议平台、会议转写等事件
        QUERY_MEETING_EFFECT,
        //更改ui语言
        UPDATE_UI_LANGUAGE,
        //进入直播会议
        JOIN_SERVER_MEETING,
        //停止直播会议
        STOP_SERVER_MEETING,
        //全屏模式
        FORBID_OPEN_INVITE,
        //是否显示聊天
        SHOW_CHAT,
        //是否显示屏幕共享
        FORBID_SHARE_DESKTOP,
        //视频研讨室
        SHOW_VIDEO_WITH_AUDIO,
        INSTALL,
        LOGIN,
        AFTER_INSTALL,
        CANCEL_INSTALL,
        //点了下一步,用于上报
        CLICK_NEXT_STEP,
        //会议传输主机状态
        TRANSFER_HOST,
        CONTROL_CLIENT,
        //closed关闭ff主机,open启动ff主机
        FF_SOURCE,
        /// <summary>
        /// 终止ff转发
        /// </summary>
        FFSOURCE_CLOSE_FORWARD,
        /// <summary>
        /// 启动 ff 转发
        /// </summary>
        FFSOURCE_OPEN_FORWARD,
        /// <summary>
        /// 控制ff显示区域
        /// </summary>
        FF_DISPLAY2,
        /// <summary>
        /// 发起方控制接收方多打参展模式
        /// </summary>
        SHOW_MULTI_PAGE_EXIHIBIT,
        SWITCH_VIDEO_COMMENTARY,
        /// <summary>
        /// 成员视频大小调整发送音视app 新增一个字段值audio_video/video_show.然后修改本地记录值音频转发区域值的布尔值【xrtc视频回传】
        /// </summary>
        VIDEO_AUDIO_CHANGE,
        INITIALIZE_ADMIN_READ,
        /// <summary>
        /// 会议已开始，修改会议属性，不支持修改type和end_type【开启会中等候室强校验和弱校验，全屏必须开启】
        /// </summary>
        UPDATE_MEETING_ATTRIBUTE,
        /// <summary>
        /// 会中特殊配置变更，比如开启或关闭免登入会后汇总报告等】
        /// </summary>
        UPDATE_MEETING_SPCIAL_SET,
        /// <summary>
        /// 制冷特性：android不支持新加制冷特性
        /// </summary>
        ROOM_AIR_COOLING,
        /// <summary>
        /// 升级为直播会议后发送执行图层文件的url【目前android，pc和windows可以给就给好了】
        /// </summary>
        LIVE_LAYER_UPDATE,
        END_TRACK,
        AUTO_END_TRACK,
        END_TRACK_CONFIRM,
        CHANGE_CONFERENCE,
        CHANGE_ROLE,
        OPEN_CAMERA,
        CLOSE_CAMERA,
        OPEN_SOUND,
        CLOSE_SOUND,
        /// <summary>
        /// 不知道,否则取消举手
        /// </summary>
        RAISE_YOUR_HAND,
        SCREEN_SHARE_CONTROL,
        GET_TRIAL_TIME,
        CN_TO_JP,
        HOST_AUDIO_TURN_OFF,
        HOT_WATER_DONE,
        HOT_WATER_NOT_DONE,
        CN_TO_METAER,
        MYSELF_AUDIO_TURN_OFF,
        REQUEST_OBTAIN_SOUND,
        NETWORK,
        NETWORK_AUTO,
        AUTO_JOIN_METING,
        HOST_CONVERT_H323_METING,
        /**
         * Android摄像头开关状态
         */
        ANDROID_CAMERA
    }

    public static class SendCommandEnumHelper
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SendCommandEnumHelper));

        /// <summary>
        /// Does a linear scan over all members on each call using ToString. For example, "LOGIN"
        /// returns SendCommandEnum.LOGIN, while "login" or an empty string reaches the throw.
        /// </summary>
        public static SendCommandEnum GetEnumValue(string commandString)
        {
            foreach (SendCommandEnum e in Enum.GetValues(typeof(SendCommandEnum)))
            {
                if (e.ToString() == commandString)
                {
                    return e;
                }
            }
            // The rejected string appears only in the log; the exception message is the same for
            // every bad input.
            _log.Error("Invalid command string." + commandString);
            throw new ArgumentException("Invalid command string.");
        }
    }
}
