using System;
using System.Reflection;
using System.Threading.Tasks;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.Models;
using lansaTor.Servers;
using WebSocket4Net;
using Xunit;

namespace lansaTor.Tests;

/// <summary>
/// Both sockets against the stand-in servers on loopback. One class, so the fixed launcher port and
/// the controllers' static state are used by one test at a time.
/// </summary>
public class SocketLinkTests
{
    private static RtcUrlParam UrlParam(string url) =>
        RtcUrlParam.loadRtcUrlParam(
            ("{\"url\":\"" + url + "\",\"meetingId\":\"123456\",\"pmi\":\"778899\",\"name\":\"Tester\"," +
             "\"accountId\":\"1001\",\"token\":\"first-token\",\"sessionId\":\"sid-1\"}").ToEntity<RpcParam>());

    [Fact]
    public async Task LauncherLinkReportsEnteringAndTakesANewToken()
    {
        using var launcher = new LauncherServer();
        launcher.Start();
        Internals.Set("lansaTor.Controllers.RtcMessageController", "RtcUrlParam", UrlParam("ws://127.0.0.1:1/ws?v=1"));

        await (Task)Internals.Call("lansaTor.Controllers.ElectronAppMessageController", "ConnectAsync");

        var entered = await launcher.WaitForCommandAsync("Notify_Enter_Meeting");
        Assert.Equal("success", (string)entered["data"]!["result"]);

        await launcher.RequestGetTokenAsync("second-token");
        var rtcUrlParam = (RtcUrlParam)Internals.Get("lansaTor.Controllers.RtcMessageController", "RtcUrlParam");
        for (var i = 0; i < 100 && rtcUrlParam.token != "second-token"; i++)
        {
            await Task.Delay(50);
        }
        Assert.Equal("second-token", rtcUrlParam.token);
    }

    /// <summary>
    /// The socket's open and close handlers show WPF tips and dialogs, which can't run here, so they
    /// are taken off the socket between its request and its open; the rest of the link is real.
    /// </summary>
    [Fact]
    public async Task SignallingLinkCarriesTheMeetingAndItsCommands()
    {
        using var server = new MeetingServer(0);
        var gate = new TaskCompletionSource();
        server.AcceptGate = gate.Task;
        server.Start();
        Internals.Set("lansaTor.Controllers.RtcMessageController", "RtcUrlParam",
            UrlParam($"ws://127.0.0.1:{server.Port}/ws?X-BIZ-VER=1.9.0004"));
        NetworkQualityUtil.TimestampPong = 0;

        await (Task)Internals.Call("lansaTor.Controllers.RtcMessageController", "ConnectAsync");

        var connection = await server.WaitForRequestAsync(r => r.IsWebSocket);
        Assert.Equal("123456", connection.Query["meetingId"]);
        Assert.Equal("1001", connection.Query["accountId"]);
        Assert.Equal("first-token", connection.Query["token"]);

        var client = Internals.Assembly.GetType("lansaTor.Controllers.RtcMessageController")!
            .GetField("WebSocketClient")!.GetValue(null);
        var socket = (WebSocket)client!.GetType().GetField("_webSocket", BindingFlags.Instance | BindingFlags.NonPublic)!
            .GetValue(client);
        socket!.Opened -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), client, "WebSocket_OnOpen");
        socket.Closed -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), client, "WebSocketOnClosed");
        gate.SetResult();
        for (var i = 0; i < 100 && socket.State != WebSocketState.Open; i++)
        {
            await Task.Delay(50);
        }

        CommandController.SendCommand(new CommandArgs { command = "PING" });
        await server.WaitForCommandAsync("PING");
        for (var i = 0; i < 100 && NetworkQualityUtil.TimestampPong == 0; i++)
        {
            await Task.Delay(50);
        }
        Assert.NotEqual(0, NetworkQualityUtil.TimestampPong);
    }
}
