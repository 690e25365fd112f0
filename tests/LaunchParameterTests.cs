using System;
using System.Text;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.Models;
using Xunit;

namespace lansaTor.Tests;

public class LaunchParameterTests
{
    // The launcher hands the program Base64 of this JSON; App.ParseRpcParam decodes it the same way.
    private const string LaunchJson =
        "{\"url\":\"ws://127.0.0.1:8800/ws?X-BIZ-VER=1.9.0004\",\"meetingId\":\"123456\",\"pmi\":\"778899\"," +
        "\"password\":\"\",\"lang\":\"cn\",\"name\":\"张三\",\"accountId\":\"1001\",\"token\":\"tok en\"," +
        "\"sessionId\":\"sid-1\",\"XBizId\":\"biz\",\"XClientAgent\":\"agent\"}";

    [Fact]
    public void LaunchArgumentBecomesTheSignallingUrl()
    {
        var argument = Convert.ToBase64String(Encoding.UTF8.GetBytes(LaunchJson));
        var rpcParam = Encoding.UTF8.GetString(Convert.FromBase64String(argument)).ToEntity<RpcParam>();

        var rtcUrlParam = RtcUrlParam.loadRtcUrlParam(rpcParam);
        var url = RtcUrlParam.GetUrl(rtcUrlParam);

        Assert.StartsWith("ws://127.0.0.1:8800/ws?X-BIZ-VER=1.9.0004&", url);
        Assert.Contains("meetingId=123456&", url);
        Assert.Contains("pmi=778899&", url);
        Assert.Contains("accountId=1001&", url);
        Assert.Contains("token=tok%20en&", url);
        Assert.Contains("name=" + Uri.EscapeDataString("张三") + "&", url);
        Assert.Contains("X-CLIENT-AGENT=agent&", url);
        Assert.EndsWith("deviceId=1001", url);
        Assert.Equal("biz", RtcUrlParam.bizId);
    }

    [Fact]
    public void HttpsLaunchUrlGivesSecureSignallingUrl()
    {
        var rpcParam = LaunchJson.Replace("ws://", "https://").ToEntity<RpcParam>();

        Assert.StartsWith("wss://127.0.0.1:8800/ws?X-BIZ-VER=1.9.0004&", RtcUrlParam.GetUrl(RtcUrlParam.loadRtcUrlParam(rpcParam)));
    }

    [Fact]
    public void NonNumericMeetingIdIsRejected()
    {
        var rpcParam = LaunchJson.Replace("\"123456\"", "\"abc\"").ToEntity<RpcParam>();

        Assert.Throws<FormatException>(() => RtcUrlParam.loadRtcUrlParam(rpcParam));
    }
}
