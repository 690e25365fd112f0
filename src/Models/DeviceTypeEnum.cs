namespace lansaTor.Models
{
    /// <summary>
    /// Values are set explicitly, so member order does not matter, but existing numbers must not
    /// change. No member is 0, so default(DeviceTypeEnum) names no device. Web = 20 is the highest,
    /// so a new type takes 21.
    /// </summary>
    public enum DeviceTypeEnum
    {
        /// <summary>
        /// 智能会议平板
        /// </summary>
        L1 = 1,
        /// <summary>
        /// 智能会议终端机
        /// </summary>
        A1 = 2,
        /// <summary>
        /// 智能会议Andriod平板-登录用户
        /// </summary>
        AndroidLoginUser = 3,
        /// <summary>
        /// 智能会议Andriod平板-游客
        /// </summary>
        AndroidGuest = 4,
        /// <summary>
        /// 智能会议iOS平板-登录用户
        /// </summary>
        iOSLoginUser = 5,
        /// <summary>
        /// 智能会议iOS平板-游客
        /// </summary>
        iOSGuest = 6,
        /// <summary>
        /// Zoom客户端参会者
        /// </summary>
        ZoomParticipant = 7,
        /// <summary>
        /// PC客户端-登录用户
        /// </summary>
        PelnorioPCLoginUser = 8,
        /// <summary>
        /// PC客户端-游客
        /// </summary>
        PelnorioPCGuest = 9,
        /// <summary>
        /// 软终端-登录用户
        /// </summary>
        W1 = 10,
        //Mac Pc客户端-登录用户
        PCMacUser = 11,
        //第三方参会端-Andorid访客
        ThirdPartyAndroid = 12,
        //第三方参会端-IOS访客
        ThirdPartyiOS = 13,
        //第三方参会端-PC访客
        ThirdPartyPC = 14,
        //第三方参会端-Mac访客
        ThirdPartyMac = 15,
        //云视频大屏-安卓
        YunshiVideoLargeScreenAndroid = 16,
        //云会议客户端-安卓
        PelnorioCloudMeetingAndroid = 17,
        //云会议客户端-苹果
        PelnorioCloudMeetingiOS = 18,
        //智慧大屏-会议室-安卓
        SmartScreenAndroidLocalMeeting = 19,
        //网页端
        Web = 20
    }
}
