using System.Collections.Generic;

namespace lansaTor.Models
{
    /// <summary>
    /// Join parameters. Property names are lower camel case, matching the keys used when this
    /// object is serialised to or from JSON.
    /// </summary>
    public class RpcParam
    {
        /// <summary>
        /// 会议地址
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// 会议地址，可用于复制给别人加入会议
        /// </summary>
        public string joinUrl { get; set; }

        /// <summary>
        /// 会议ID
        /// </summary>
        public string meetingId { get; set; }

        /// <summary>
        /// 个人会议号
        /// </summary>
        public string pmi { get; set; }

        /// <summary>
        /// 会议主题
        /// </summary>
        public string topic { get; set; }

        /// <summary>
        /// 会议密码
        /// </summary>
        public string password { get; set; }

        /// <summary>
        /// 会议UI视觉语言
        /// </summary>
        public string lang { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 用户账号ID
        /// </summary>
        public string accountId { get; set; }

        /// <summary>
        /// 账户在线状态
        /// </summary>
        public int clientType { get; set; }

        /// <summary>
        /// 会议node 鉴权token
        /// </summary>
        public string token { get; set; }

        /// <summary>
        /// 静音
        /// </summary>
        public bool soundForbid { get; set; }

        /// <summary>
        /// 关闭摄像头
        /// </summary>
        public bool cameraForbid { get; set; }

        /// <summary>
        /// 音视会议ID
        /// </summary>
        public string sessionId { get; set; }

        /// <summary>
        /// 音视会议SDKAppId
        /// </summary>
        public string sdkAppId { get; set; }

        /// <summary>
        /// 音视会议SDKToken
        /// </summary>
        public string sdkJwtToken { get; set; }

        /// <summary>
        /// 解析的rtc地址
        /// </summary>
        public string sdkRtcUrl { get; set; }

        /// <summary>
        /// 解析joinUrl中的路由数组信息
        /// </summary>
        public List<XRtcInfo> fxRtcInfo { get; set; }

        /// <summary>
        /// 白板用
        /// </summary>
        public List<string> userIdList { get; set; }

        /// <summary>
        /// 转写开关
        /// </summary>
        public int transcribe { get; set; }

        /// <summary>
        /// 加入会中时使用的令牌
        /// </summary>
        public string pd { get; set; }

        /// <summary>
        /// JWT token
        /// </summary>
        public string jwtToken { get; set; }

        /// <summary>
        /// 全局追踪ID对应HttpHeader中的X-BizId 用于故障排查
        /// </summary>
        public string XBizId { get; set; }

        /// <summary>
        /// 客户端上报&发布SDK的URL信息用于正式环境、调测环境、海外（SDK接口列表）匹配
        /// </summary>
        public string XClientAgent { get; set; }


        /// <summary>
        /// 多路由服务地址
        /// </summary>
        public List<string> fxUrl { get; set; }

        public Extension extension { get; set; }
        /// <summary>
        /// 会议等候室是否开启
        /// </summary>
        public bool waitingRoom { get; set; }

        /// <summary>
        /// 是否强制使用等候室（用于正式会议）
        /// </summary>
        public bool joinWaitingRoom { get; set; }

        /// <summary>
        /// 是否创建会议
        /// </summary>
        public bool isCreateMeeting { get; set; }
        // H323音视频窗口选项
        public int useH323Window { get; set; }
        // 使用音视频窗口时的转发IP
        public string h323AccessIp { get; set; }
        //端口
        public string h323AccessPort { get; set; }

        /// <summary>
        /// 预加载的会议
        /// </summary>
        public bool preload { get; set; }

        /// <summary>
        /// 客户端启动时间startup
        /// </summary>
        public long startup { get; set; }

        /// <summary>
        /// webView实际的访问地址（可能是预加载页面地址）
        /// </summary>
        public string webUrl { get; set; }
    }

    /// <summary>
    /// One routing entry taken from joinUrl; the values are kept as plain strings.
    /// </summary>
    public class XRtcInfo
    {
        public string key { get; set; }

        public string location { get; set; }

        public string value { get; set; }
    }
}
