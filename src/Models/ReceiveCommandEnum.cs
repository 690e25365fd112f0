namespace lansaTor.Models
{
    /// <summary>
    /// Values come from position: NOTIFY_MEETING_INFO is 0, ATTENDEE_LIST 3, PONG 4. Inserting or
    /// reordering members shifts every later value. NONE is last, so default(ReceiveCommandEnum) is
    /// NOTIFY_MEETING_INFO, not NONE; set NONE explicitly where a fallback is meant. ATTENDEE_LIST
    /// is 0 in SendCommandEnum, so never convert between the two enums by number.
    /// </summary>
    public enum ReceiveCommandEnum
    {
        NOTIFY_MEETING_INFO,//通知会议信息
        NOTIFY_ATTENDEE_JOIN,//通知参会者加入
        MEETING_START_INFO,//开会信息
        ATTENDEE_LIST,//参会人列表
        PONG,//pong
        CHANGENAME,//修改名称
        SOUND_SWITCH,//静音控制
        SWITCH_CAMERA,//摄像头控制
        NOTIFY_ASK_CAMERA_SWITCH,//通知请求摄像头
        KICK,//请离会议
        JOIN_MEETING,//加入会议
        NOTIFY_LEAVE,//通知离开会议
        LEAVE,//离开会议
        CHANGELANG,//调整语言
        REMOTE_LOGIN,//异地登录
        SOUND_SWITCH_RESPONSE,//静音变更响应
        NTY_TRANSCRIBE_CHANGED,//转写状态发生变化
        NTY_TRANSLATE_CHANGED,//翻译状态发生变化
        RSP_CHECK_SUBTITLE_STATUS,//当前会议实况转写/语音翻译状态
        RSP_QUERY_MEETING_TIME,//当前会议可延时时间长度(单位分钟，-1表示无限长)
        HAS_TRANS_DURATION,//剩余实时转写时长单位秒
        FORCE_OCCUPY,//被迫下线通知
        EXTEND_MEETING_TIME_TIP,//会议延长通知
        RSP_EXTEND_MEETING_TIME,//延长会议时长响应
        MEETING_ROOM_REMAIN_TIME,//会议剩余时长通知
        CHECK_SENSITIVE_RESPONSE,//检查敏感词返回
        RSP_QUERY_MEETING_ROOM_INFO,//查询会议室信息
        RESPONSE_SET_TRANSCRIBE_LANGUAGE,//设置实况转写语言
        NTY_SWITCH_LIVE_STREAM_STATUS,//开启关闭会议直播通知
        NTY_QUERY_SAVE_SUMMARY_INFO,//保存会议纪要开启状态
        NTY_END_MEETING_TIP,//会议快结束通知
        RSP_SCREEN_WATERMARK_EFFECTIVE_USER,//当前会议开启了屏幕水印的用户
        RSP_SWITCH_SCREEN_WATERMARK_STATUS,//屏幕水印开关成功
        NTY_SWITCH_SCREEN_WATERMARK_STATUS,//屏幕水印开关状态发生改变
        RSP_SCREEN_WATERMARK_SWITCH,//当前会议屏幕水印开关状态
        RSP_QUERY_OLD_VERSION_USER,//旧版本客户端用户列表
        RSP_CHANGE_TMPUSERID,//变更临时账号响应
        NTY_CHANGE_TMPUSERID,//变更临时账号广播
        RESPONSE_SWITCH_WHITEBOARD_SHARING,//开启关闭白板改变
        NOTIFY_SWITCH_WHITEBOARD_SHARING,//通知开启/关闭白板改变
        RESPONSE_SWITCH_WHITEBOARD_COLLABORATION,//开启关闭白板协同改变
        NOTIFY_SWITCH_WHITEBOARD_COLLABORATION,//通知开启关闭白板协同改变
        RESPONSE_SET_SHARE_PERMISSION,//设置共享权限
        NOTIFY_SET_SHARE_PERMISSION,//通知设置共享权限
        RESPONSE_SET_GLOBAL_PERSPECTIVE_LAYOUT,//设置全局视角的布局方式
        NOTIFY_SET_GLOBAL_PERSPECTIVE_LAYOUT,//通知设置全局视角的布局方式
        RESPONSE_SET_SINGLE_GLOBAL_PERSPECTIVE_LAYOUT,//设置单个视角布局返回
        NOTIFY_SET_SINGLE_GLOBAL_PERSPECTIVE_LAYOUT,//设置单个全局视角布局改变通知
        RESPONSE_QUERY_MEETING_CUSTOM_LAYOUT,//查询自定义布局状态返回
        NOTIFY_ALL_SOUND_MUTE,//通知全体静音
        RESPONSE_ALL_SOUND_MUTE,//返回全体静音
        NOTIFY_CANCEL_ALL_SOUND_MUTE,//通知取消全体静音
        RESPONSE_CANCEL_ALL_SOUND_MUTE,//响应取消全体静音
        NOTIFY_SET_SHARE_RANGE,//通知设置共享范围
        RESPONSE_SET_CHAT_RANGE,//设置聊天范围成功
        NOTIFY_SET_CHAT_RANGE,//通知设置发起范围
        RESPONSE_BROADCAST_MESSAGE_FX,//返回广播发言
        NOTIFY_BROADCAST_MESSAGE_FX,//通知广播消息
        RESPONSE_QUERY_CHAT_HISTORY_MESSAGE,//查询聊天历史消息返回
        NOTIFY_ASK_SOUND_SWITCH,//通知询问解除静音
        NOTIFY_LOCK,//通知锁定会议
        RESPONSE_SET_ROLE,//设置角色返回
        NOTIFY_ROLE_CHANGE,//通知角色改变
        MESSAGE,//聊天消息
        WARN_FRAUD,//防诈骗提醒
        NTY_AUDIO_WAIT_TIMEOUT,//断开超时通知
        NTY_AUDIO_OFFSET_LIMIT,//断开次数超限
        /// <summary>
        /// These three names use mixed case, unlike the rest; a case-sensitive name lookup must
        /// match them as written.
        /// </summary>
        Request_Get_Token,
        Quit_Meeting,
        Active_Meeting,
        NOTIFY_WAIT_ROOM_ATTENDEE_JOIN,//通知等候室参会人加入
        NOTIFY_WAIT_ROOM_MEETING_INFO,//通知等候室会议信息
        START_WAITING_ROOM,//发起等候室
        RESPONSE_START_WAITING_ROOM,//发起等候室返回
        NOTIFY_START_WAITING_ROOM,//通知待入场者开启等候室
        WAITING_ROOM_ENTER_MEETING,//请求进入会议
        NOTIFY_WAITING_ROOM_ENTER_MEETING, //通知进入会议

        QUIT_WAITING_ROOM,//请求主动退出等候室

        NOTIFY_QUIT_WAITING_ROOM,//通知有参会者主动退出

        REMOVE_WAITING_ROOM,//请求踢出等候室
        NOTIFY_REMOVE_WAITING_ROOM,//通知参会者被踢出等候室
        CLOSE_WAITING_ROOM,//请求关闭等候室
        ALL_REMOVE_WAITING_ROOM,//请求全体移出等候室
        RESPONSE_QUERY_WAITING_ROOM,//请求等候室信息返回
        RESPONSE_REMOVE_WAITING_ROOM,//请求踢出等候室返回
        RESPONSE_WAITING_ROOM_ENTER_MEETING,//请求进入会议返回
        RESPONSE_ALL_WAITING_ROOM_ENTER_MEETING,//等候室参会者全体进会返回
        NOTIFY_CLOSE_WAITING_ROOM,//通知等候室关闭
        RESPONSE_CLOSE_WAITING_ROOM,//通知等候室关闭返回
        RESPONSE_ALL_REMOVE_WAITING_ROOM,//请求等候室参会者全体移出,
        RESPONSE_CALL_H323,//拨号遥控器返回终端设备结果
        ESTABLISH_FOCUS_VIDEO,//开始全局视频 请求
        RESPONSE_ESTABLISH_FOCUS_VIDEO,
        NOTIFY_ESTABLISH_FOCUS_VIDEO,
        UNDO_FOCUS_VIDEO,//取消全局视频 请求
        RESPONSE_UNDO_FOCUS_VIDEO,
        NOTIFY_UNDO_FOCUS_VIDEO,
        REPLACE_FOCUS_VIDEO,//替换 请求
        RESPONSE_REPLACE_FOCUS_VIDEO,
        NOTIFY_REPLACE_FOCUS_VIDEO,
        RESPONSE_SWITCH_SUBTITLES,//切换远端字幕
        RESPONSE_SWITCH_ATTENDEE_SUBTITLES,//切换单个与会者字幕
        NOTIFY_SWITCH_ATTENDEE_SUBTITLES,//通知切换单个参会者字幕
        RESPONSE_SET_SUBTITLES_LANG,//设置字幕语言
        RESPONSE_SET_SUBTITLES_TRANSLATE_LANG,//设置翻译字幕语言
        NTY_HAS_TRANS_RIGHTS,//转写权益
        NOTIFY_SUBTITLES_TRIAL_END,/*免费字幕翻译时长超限，关闭字幕同时，
                                     字幕翻译功能修改为免费试用结束提示*/
        NONE//默认
    }
}
