/*
 * Builds the WebSocket address for the real-time connection. loadRtcUrlParam copies an RpcParam
 * into a new instance, and GetUrl turns that instance into a ws or wss URL whose query carries
 * every non-null public property. Because GetUrl reflects over all properties, adding a public
 * property adds a URL parameter. bizId and joinWaitingRoom are static, so all instances share
 * them.
 */
using System;
using System.Reflection;
using System.Text;

namespace lansaTor.Controllers
{
    public class RtcUrlParam
    {

        /// <summary>
        /// loadRtcUrlParam overwrites this for every instance. GetUrl still emits it, because
        /// GetProperties also returns public static properties.
        /// </summary>
        public static string bizId { get; internal set; } = "tjzs";
        public string url { get; internal set; }
        public int pmi { get; internal set; }
        public long meetingId { get; internal set; }
        public string password { get; internal set; }
        public int tmpuserid { get; internal set; }
        public string name { get; internal set; }
        public long accountId { get; internal set; } = 0;
        public string token { get; internal set; }
        public string sid { get; internal set; }
        public string lang { get; internal set; } = "cn";
        public int deviceType { get; internal set; } = (int)Models.DeviceTypeEnum.PelnorioPCLoginUser;
        public string speex { get; internal set; } = "10";
        public string XClientAgent { get; internal set; }
        public string XClientLang { get; internal set; } = "zh-cn";
        public string XClientNetwork { get; internal set; }
        public string Accept { get; internal set; } = "application/json";
        public string ContentType { get; internal set; } = "application/json";
        // 摄像头禁用
        public bool cameraForbid { get; set; }
        // 语音禁用
        public bool soundForbid { get; set; }
        public static bool joinWaitingRoom{ get; set; }

        public static string GetUrl(RtcUrlParam rtcParams)
        {
            // Only http and https are mapped, to ws and wss. Any other scheme passes through
            // unchanged.
            var builder = new UriBuilder(rtcParams.url);
            if (builder.Scheme == "https")
            {
                builder.Scheme = "wss";
            }
            else if (builder.Scheme == "http")
            {
                builder.Scheme = "ws";
            }
            var url = builder.Uri.ToString();
            StringBuilder stringBuilder = new StringBuilder(url);
            stringBuilder.Append("&");

            // 获取参数并拼接
            foreach (var item in typeof(RtcUrlParam).GetProperties())
            {
                var propValue = item.GetValue(rtcParams);
                if (propValue != null)
                {
                    var key = item.Name;
                    var value = propValue.ToString();
                    if (key == "url")
                    {
                        continue;
                    }
                    // Header-style properties are renamed to hyphenated forms, for example
                    // XClientAgent becomes X-CLIENT-AGENT.
                    if (key == "ContentType")
                    {
                        key = "Content-Type";
                    }
                    else if (key == "XClientAgent")
                    {
                        key = "X-CLIENT-AGENT";
                    }
                    else if (key == "XClientNetwork")
                    {
                        key = "X-CLIENT-NETWORK";
                    }
                    else if (key == "XClientLang")
                    {
                        key = "X-Client-Lang";
                    }
                    if (value != null)
                    {
                        // Values are percent-escaped, so the name "A B" is sent as name=A%20B.
                        // Bools appear as True or False.
                        stringBuilder.Append($"{key}={Uri.EscapeDataString(value)}&");
                    }
                }
            }
            // deviceId is not a property; it repeats accountId.
            stringBuilder.Append($"deviceId={rtcParams.accountId}&");
            return stringBuilder.ToString().TrimEnd('&');
        }


        public static RtcUrlParam loadRtcUrlParam(Models.RpcParam rpcParam)
        {
            var rtcParams = new RtcUrlParam
            {
                url = rpcParam.url,
                meetingId = long.Parse(rpcParam.meetingId),
                pmi = int.Parse(rpcParam.pmi),
                password = rpcParam.password,
                lang = rpcParam.lang,
                name = rpcParam.name,
                accountId = long.Parse(rpcParam.accountId),
                deviceType = (int)Models.DeviceTypeEnum.PelnorioPCLoginUser,
                token = rpcParam.token,
                sid = rpcParam.sessionId,
                cameraForbid = rpcParam.cameraForbid,
                soundForbid = rpcParam.soundForbid
            };
            // A null agent becomes empty text, so X-CLIENT-AGENT is still sent, with an empty
            // value.
            rtcParams.XClientAgent = rpcParam.XClientAgent ?? "";
            bizId = rpcParam.XBizId ?? "tjzs";
            return rtcParams;
        }
    }
}
