namespace lansaTor.Models
{
    /// <summary>
    /// Values come from position: ATTENDEE_LIST is 0, PING 1, CHANGENAME 2. Inserting or reordering
    /// members shifts every later value. Names shared with ReceiveCommandEnum carry different
    /// numbers there (CHANGENAME is 5), so map between the two by name.
    /// </summary>
    public enum SendCommandEnum
    {
        ATTENDEE_LIST,//请求参会人列表
        PING,//ping
        CHANGENAME,//修改名称
        SOUND_SWITCH,//静音控制
        SWITCH_CAMERA,//摄像头控制
        KICK,//请离会议
        OVER,//请求开会
        LEAVE,//离开会议
        CHANGELANG,//调整语言
        SWITCH_TRANSCRIBE,//开启/关闭实况转写
        SWITCH_TRANSLATE,//开启/关闭语音翻译
        CHECK_SUBTITLE_STATUS,//查询当前会议实况转写/语音译状态
        CHANGE_HOST,//变更会议主持人
        QUERY_MEETING_TIME,//查询当前会议可延时时间长度
        EXTEND_MEETING_TIME,//延长会议
        CHECK_SENSITIVE,//检查是否包含敏感词
        QUERY_MEETING_ROOM_INFO,//查询会议室信息
        SET_TRANSCRIBE_LANGUAGE,//设置实况转写语言
        SWITCH_LIVE_STREAM_STATUS,//开启关闭会议直播
        QUERY_SAVE_SUMMARY_INFO,//查询保存会议纪要开启状态
        SWITCH_SPEAKER_SEPARATION,//开启/关闭说话人分离
        QUERY_SCREEN_WATERMARK_EFFECTIVE_USER,//查询当前会议开启水印的用户
        SWITCH_SCREEN_WATERMARK_STATUS,//单个用户开启/关闭屏幕水印
        QUERY_SCREEN_WATERMARK_SWITCH,//查询当前会议屏幕水印开关
        QUERY_OLD_VERSION_USER,//查询旧版本客户端用户列表
        CHANGE_TMPUSERID,//变更临时账号
        SWITCH_WHITEBOARD_SHARING,//开启关闭白板
        SWITCH_WHITEBOARD_COLLABORATION,//开启/关闭白板协同
        SET_SHARE_PERMISSION,//设置共享权限
        SET_GLOBAL_PERSPECTIVE_LAYOUT,//设置会议全局视角布局
        SET_SINGLE_GLOBAL_PERSPECTIVE_LAYOUT,//设置单个全局视角布局
        QUERY_MEETING_CUSTOM_LAYOUT,//当前会议自定义布局状态
        ALL_SOUND_MUTE,//全体静音
        CANCEL_ALL_SOUND_MUTE,//取消全体静音
        SET_SHARE_RANGE,//设置共享范围
        SET_CHAT_RANGE,//设置聊天范围
        BROADCAST_MESSAGE_FX,//广播消息
        QUERY_CHAT_HISTORY_MESSAGE, //查询聊天历史消息
        ASK_SOUND_SWITCH,//请求取消静音
        LOCK,//锁定会议
        SET_ROLE,//设置角色
        /// <summary>
        /// These two names use mixed case; a case-sensitive name lookup must match them exactly.
        /// </summary>
        Notify_Enter_Meeting,//请求进入会议
        Notify_Quit_Meeting,//请求退出会议

    }
}
