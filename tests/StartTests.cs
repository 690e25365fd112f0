using System.Collections.Generic;
using System.Threading;
using lansaTor.Common.Utils;
using lansaTor.Models;
using lansaTor.XrtcWrapper;
using Xunit;

namespace lansaTor.Tests;

public class StartTests
{
    /// <summary>
    /// The media-engine steps of the start (MainWindow.InitXrtc: initialise, then enter the room
    /// with the launch parameters) and the leave, against the stand-in library beside the tests.
    /// The enter-room callback's own work shows WPF tips, so the leave is what is observed here.
    /// </summary>
    [Fact]
    public void MediaEngineEntersTheRoomAndReportsTheLeave()
    {
        var rpcParam = ("{\"accountId\":\"1001\",\"name\":\"Tester\",\"pmi\":\"778899\",\"sdkRtcUrl\":\"127.0.0.1\"," +
                        "\"sdkAppId\":\"1\",\"fxRtcInfo\":[{\"key\":\"authorization\",\"value\":\"sig\"}]}").ToEntity<RpcParam>();
        var exited = new ManualResetEventSlim();
        var reason = -1;
        void OnExit(int r)
        {
            reason = r;
            exited.Set();
        }

        XRTCCallbackEvents.OnExitRoom += OnExit;
        try
        {
            XRTCApi.Initialize(XRTCLogLevel.XRTCLogLevelInfo);
            XRTCApi.SetXrtcGatewaySignParams(XRTCCustomSignAuthType.XRTCCustomSignAuthTypeQuery,
                new Dictionary<string, string> { { "authorization", "sig" } });
            XRTCApi.EnterRoom(rpcParam.sdkRtcUrl, rpcParam.sdkAppId, rpcParam.accountId, rpcParam.name, "sig",
                int.Parse(rpcParam.pmi), "unknown", null);
            XRTCApi.ExitRoom();

            Assert.True(exited.Wait(5000));
        }
        finally
        {
            XRTCCallbackEvents.OnExitRoom -= OnExit;
        }

        Assert.Equal((int)XRTCExitReason.SELF_EXIT, reason);
        Assert.Equal(0, LocalDatabase.Setting.Read(LocalDatabase.Setting.SettingKey.MEETING_STATE, -1));
    }
}
