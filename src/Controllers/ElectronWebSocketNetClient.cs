/*
 * Keeps one websocket connection open to the companion app, passing each received text message to
 * ElectronAppMessageController and sending outgoing text through a shared queued worker pool.
 * ConnectWebSocket builds a fresh socket and wires its events. A successful open resets the retry
 * count, starts an 8-second PING timer and announces entry to the meeting. An exception while
 * opening, or a close nobody asked for, leads to Reconnect, which waits 3 seconds and calls
 * ConnectWebSocket again. The _closeRequested flag, set by Disconnect and Dispose and cleared by
 * ConnectWebSocket, is what tells an intended close apart from a drop.
 */
using lansaTor.Common.Utils;
using log4net;
using Newtonsoft.Json;
using SuperSocket.ClientEngine;
using System;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Timers;
using lansaTor.Utils;
using WebSocket4Net;
using WebSocketState = WebSocket4Net.WebSocketState;

namespace lansaTor.Controllers;

/// <summary>
/// Client for the websocket link to the companion app. A failed connect or any close not requested
/// through Disconnect or Dispose schedules another attempt, up to MaxReconnectAttempts in a row.
/// A successful open resets the count.
/// </summary>
public class ElectronWebSocketNetClient : IElectronWebSocket, IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ElectronWebSocketNetClient));
    /// <summary>
    /// Counts consecutive attempts since the last successful open. Because it is static, every
    /// instance of this client shares one count.
    /// </summary>
    private static int _reconnectAttempts = 0;
    private WebSocket4Net.WebSocket _webSocket;
    /// <summary>
    /// Volatile because Disconnect and Dispose write it while the socket's Closed handler reads it.
    /// A true value suppresses reconnecting.
    /// </summary>
    private volatile bool _closeRequested;

    private readonly string _url;
    private const int MaxReconnectAttempts = 24;
    private const int PingIntervalSeconds = 8;
    private System.Timers.Timer _pingTimer;
    static readonly QueuedActionPool ElectronMessageSendThreadPool=new QueuedActionPool("ElectronMessageSendThreadPool");

    public ElectronWebSocketNetClient(string url)
    {
        _url = url;
    }

    public async Task ConnectWebSocket()
    {
        // Cleared first so that, after an earlier Disconnect, a close of the new socket counts as
        // a drop again.
        _closeRequested = false;
        try
        {
            // A new socket object is created on every attempt and the handlers are attached to
            // that new object.
            _webSocket = new WebSocket4Net.WebSocket(
                _url,
                "",
                null,
                null,
                "",
                "",
                WebSocketVersion.None,
                null,
                SslProtocols.None,
                0
            );
            _webSocket.Security.EnabledSslProtocols = SslProtocols.Tls12;
            // These library-level pings run alongside the application PING text that the timer in
            // SendPingTask sends.
            _webSocket.EnableAutoSendPing = true;
            _webSocket.AutoSendPingInterval = 3000;
            _webSocket.MessageReceived += WebSocketOnMessageReceived;
            _webSocket.Opened += WebSocket_OnOpen;
            _webSocket.Error += WebSocketOnError;
            _webSocket.Closed += WebSocketOnClosed;


            Log.Info("Electron start connect WebSocket..."+ _url);

            _webSocket.Open();
        }
        catch (Exception ex)
        {
            Log.Error("Electron WebSocket connection failed: " + ex.Message, ex);
            if (ex.InnerException != null)
            {
                Log.Error("Electron InnerException ： " + ex.InnerException.Message);
            }

            // Only exceptions thrown while building or opening the socket reach this point, and
            // each one uses up an attempt in Reconnect.
            await Reconnect();
        }
    }

    private void WebSocketOnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        ElectronAppMessageController.OnWebSocketMessageReceived(e.Message);
    }


    private  void WebSocketOnError(object sender, ErrorEventArgs e)
    {
        Log.Error("Electron The websocket connection encountered an exception, error description:" + e.Exception.Message, e.Exception);
    }
    private  void WebSocket_OnOpen(object sender, EventArgs e)
    {
        Log.Info("Electron Websocket connection established");
        // Resetting here gives a fresh budget of 24 attempts after each successful connection.
        _reconnectAttempts = 0;
        // Creates the PING timer only on the first open. After a reconnect, the existing timer
        // keeps running.
        SendPingTask();
        Log.Info("Electron success connect WebSocket...");
        CommandController.SendCommandToElectronServer(new CommandArgs
        {
            command = "Notify_Enter_Meeting",
            data = new
            {
                result = "success",
                code = ErrorCode.Success.Code,
                codeDesc = ErrorCode.Success.Description
            }
        }, true);
    }


    private async void WebSocketOnClosed(object sender, EventArgs e)
    {
        Log.Warn("Electron The websocket connection has been disconnected, error:" +e.ToJson() );
        // A close after Disconnect or Dispose is intended, so no reconnect is scheduled.
        if (_closeRequested)
        {
            return;
        }

        // Reconnect runs on the thread pool, so this handler returns without waiting out the
        // 3-second delay.
        Task.Run(Reconnect).LogExceptions();
    }

    private async Task Reconnect()
    {
        // The count goes up before the check. With MaxReconnectAttempts at 24, calls 1 to 24 try
        // again, and the 25th call in a row logs and stops. Only a successful open resets the
        // count.
        _reconnectAttempts++;
        if (_reconnectAttempts > MaxReconnectAttempts)
        {
            Log.Error(
                $"Electron WebSocket reconnection attempts exceed the limit，reconnectAttempts:{_reconnectAttempts},MaxReconnectAttempts：{MaxReconnectAttempts}");
            return;
        }

        Log.Info(
            $"Electron Reconnecting...reconnectAttempts:{_reconnectAttempts},MaxReconnectAttempts：{MaxReconnectAttempts}");
        await Task.Delay(3000);
        await ConnectWebSocket();
    }


    public void SendText(string message, bool enablePrintLog = true)
    {
        // A message sent while the socket is not open is dropped with no log entry and no error.
        if (IsWebSocketConnected())
        {
         
            ElectronMessageSendThreadPool.QueueWorkItem(() =>
            {
                // Send runs later on a pool thread, so the socket may have closed after the check.
                // Failures are caught and are logged only when enablePrintLog is true.
                try
                {
                    _webSocket.Send(message);
                }
                catch (Exception e)         
                {
                    if (enablePrintLog)
                    {
                        Log.Error("Electron SendText error: " + e.Message,e);
                    }

                    if (e.InnerException != null)
                    {
                        if (enablePrintLog)
                        {
                            Log.Error("Electron InnerException： " + e.InnerException.Message);
                        }
                    }
                }
            }, true);
        }
    }

    private void SendPingTask()
    {
        // Keeps a reconnect from creating a second timer. The Elapsed handler checks the
        // connection itself, so ticks while disconnected send nothing.
        if (_pingTimer == null)
        {
            _pingTimer = new System.Timers.Timer(PingIntervalSeconds * 1000);
            _pingTimer.Elapsed += (sender, e) =>
            {
                if (IsWebSocketConnected())
                {
                    SendText("{\"command\": \"PING\"}", true);
                }
            };
            _pingTimer.Start();
        }
    }


    /// <summary>
    /// Returns false before the first ConnectWebSocket and in every state other than Open.
    /// </summary>
    public bool IsWebSocketConnected()
    {
        if (_webSocket == null)
        {
            return false;
        }

        return _webSocket.State == WebSocketState.Open;
    }

    public void Disconnect()
    {
        // Set before closing so that the Closed handler sees it and skips Reconnect.
        _closeRequested = true;
        _webSocket?.CloseAsync();
        Log.Info("Electron WebSocket disconnected");
    }

    public void Dispose()
    {
        _closeRequested = true;
        // Close is skipped when the socket is already closed. Disposing the timer stops further
        // PING ticks.
        if (_webSocket != null && _webSocket.State!=WebSocketState.Closed)
        {
            _webSocket.Close();
        }
        _pingTimer?.Dispose();
    }
}
