/*
 * Keeps one WebSocket connection to the RTC server open and rebuilds it when it drops.
 * ConnectWebSocket creates the socket. The Opened, Error and Closed handlers update a shared
 * _isConnecting flag and static attempt counters. A drop sends control to Reconnect, which
 * refreshes the token, rebuilds the URL and calls ConnectWebSocket again after a 5-second delay.
 * After 12 failed attempts it raises a connection-lost event, and on the next overflow it shows a
 * dialog that lets the user leave. Text and binary sends are queued on a shared pool and are
 * dropped while the socket is not open.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using log4net;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using lansaTor.Common.Utils;
using lansaTor.IData;
using lansaTor.TipsModule;
using lansaTor.XrtcWrapper;
using Application = System.Windows.Application;
using ErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;
using Timer = System.Timers.Timer;
using WebSocket = WebSocket4Net.WebSocket;

namespace lansaTor.Controllers
{
    public sealed class RtcWebSocketNetClient : IWebSocket
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RtcWebSocketNetClient));

        /// <summary>
        /// Static, so every instance queues its sends on the same pool. Sends run off the calling
        /// thread, in queue order.
        /// </summary>
        private static readonly QueuedActionPool MessageSendThreadPool = new QueuedActionPool("MessageSendThreadPool");

        /// <summary>
        /// Replaced under _connectLockPad but read without it from the send, ping and timer
        /// threads, hence volatile.
        /// </summary>
        private volatile WebSocket _webSocket;
        /// <summary>
        /// Reconnect rebuilds this from RtcMessageController.RtcUrlParam before each connect, so
        /// only the first connect uses the constructor value as given.
        /// </summary>
        private string _url;

        // 重连尝试相关变量
        private const int MaxReconnectAttempts = 12;
        /// <summary>
        /// Static, so it is shared by all instances. Counts Reconnect calls since the last
        /// successful open. WebSocket_OnOpen, the constructor and the external reconnect event
        /// reset it to 0.
        /// </summary>
        private static volatile int _reconnectAttempts;
        /// <summary>
        /// Static. Counts how often the attempt limit has been exceeded. At 0 an overflow raises
        /// connection-lost and moves it to 1. At 1 the next overflow shows the leave dialog
        /// instead.
        /// </summary>
        private static volatile int _retryCount;

        // ping定时任务
        private const int PingIntervalSeconds = 5;
        /// <summary>
        /// Created once, on the first successful open, and disposed in Dispose.
        /// </summary>
        private Timer _pingTimer;

        /// <summary>
        /// Set to true only inside Reconnect under _lockPad. Cleared by the open, error and close
        /// handlers, by ConnectWebSocket's catch, and on every early return from Reconnect, so a
        /// second Reconnect is refused while one is in flight.
        /// </summary>
        private bool _isConnecting; // 标记WebSocket是否正在连接中

        public RtcWebSocketNetClient(string url)
        {
            Log.Debug($"RtcWebSocketNetClient:{GetHashCode()}");
            _url = url;
            AllowReConnect = true;
            _reconnectAttempts = 0;
            _retryCount = 0;
            // Subscribes to a static event, which keeps this instance reachable until Release
            // unsubscribes it.
            InternalEvents.OnWebSocketSharpClientReconnect += InternalEventsOnWebSocketSharpClientReconnect;
        }

        /// <summary>
        /// Resets AllowReConnect and the attempt count, so a new series of up to 12 attempts starts
        /// even after the limit was reached. _retryCount is not reset here.
        /// </summary>
        private async void InternalEventsOnWebSocketSharpClientReconnect()
        {
            Log.Debug($"RtcWebSocketNetClient:{GetHashCode()}  InternalEventsOnWebSocketSharpClientReconnect");
            AllowReConnect = true;
            _reconnectAttempts = 0;
            await Reconnect();
        }

        // 连接WebSocket服务器
        public void ConnectWebSocket()
        {
            // Serialises socket creation so that two concurrent callers cannot each build and open
            // a separate socket.
            Monitor.Enter(_connectLockPad);
            try
            {
                // A socket that is still connecting or already open is left alone. This makes
                // repeated calls harmless.
                if (_webSocket?.State == WebSocketState.Connecting || _webSocket?.State == WebSocketState.Open)
                {
                    Log.Debug("the websocket is connecting or is open, can't create new one");
                    return;
                }

                // 断开旧的连接
                _webSocket?.Dispose();
                // Appending with '&' requires _url to already carry a query string. The tick value
                // makes each connect URL distinct.
                _url = $"{_url}&t={DateTime.Now.Ticks}";
                _webSocket = new WebSocket(_url);

                // Restricts the handshake to TLS 1.2 only.
                _webSocket.Security.EnabledSslProtocols = SslProtocols.Tls12;

                // Library-level pings every 3000 ms. These are separate from the application
                // "PING" command that SendPingTask sends every 5 s.
                _webSocket.EnableAutoSendPing = true;
                _webSocket.AutoSendPingInterval = 3000;

                _webSocket.MessageReceived += WebSocketOnMessageReceived;
                _webSocket.Opened += WebSocket_OnOpen;
                _webSocket.Error += WebSocketOnError;
                _webSocket.Closed += WebSocketOnClosed;

                // Splitting on '?' logs only the address part and drops the query parameters.
                Log.Info("start connect WebSocket..." + _url.Split('?')[0]);
                _webSocket.Open();
            }
            catch (Exception e)
            {
                Log.Error("WebSocket connection failed: " + e.Message, e);
                if (e.InnerException != null)
                {
                    Log.Error("InnerException ： " + e.InnerException.Message);
                }
                // Clears the flag first, because Reconnect returns immediately while _isConnecting
                // is true. The reconnect then runs on the thread pool so it does not run under
                // _connectLockPad.
                _isConnecting = false;
                Task.Run(async () => { await Reconnect(); });
            }
            finally
            {
                Monitor.Exit(_connectLockPad);
            }
        }

        /// <summary>
        /// E3000000 is sent only while no open has succeeded yet. P4000005 is sent on every close,
        /// and then a reconnect is attempted.
        /// </summary>
        private async void WebSocketOnClosed(object sender, EventArgs e)
        {
            _isConnecting = false; // 标记WebSocket不再连接中
            if (_isFirstEstablishingConnection) // 首次进会时调用这一行
            {
                IDataController.GetInstance().SendMapEvent(IDateCode.E3000000, null);
            }

            IDataController.GetInstance().SendMapEvent(IDateCode.P4000005, null);
            Log.Warn("The websocket connection has been disconnected");
            await Reconnect(true);
        }

        private void WebSocketOnError(object sender, ErrorEventArgs e)
        {
            _isConnecting = false; // 标记WebSocket不再连接中
            Log.Error("The websocket connection encountered an exception, error description:" + e.Exception.Message, e.Exception);
        }

        private void WebSocketOnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Each text frame is passed unchanged to RtcMessageController.
            RtcMessageController.OnWebSocketMessageReceived(e.Message);
        }

        private void WebSocket_OnOpen(object sender, EventArgs e)
        {
            _isConnecting = false; // 标记WebSocket不再连接中
            Log.Info("success connect WebSocket...");
            MessageEvents.RaiseOnNotifyInfoRtcConnectionStatus(true);
            // Both counters go back to 0. A later drop therefore gets a full 12 attempts, and the
            // two-stage overflow handling starts over.
            _reconnectAttempts = 0;
            _retryCount = 0;
            GlobalMeetingInfo.ApplyLocalCaptionLangConfig();
            GlobalMeetingInfo.ApplyLocalCaptionSettingConfig();

            // The first open and later reopens take different paths. The flag is cleared inside
            // the first branch, so every later open counts as a reconnect.
            if (_isFirstEstablishingConnection)
            {
                // 首次建立连接
                SendPingTask();
                // The ping timer is started only here, so each instance creates at most one timer.
                _isFirstEstablishingConnection = false;
                InternalEvents.TriggerIsFirstEstablishingConnectionEvent();

                // 依据客户端本地缓存的字幕开启状态操作字幕开启关闭
                // 上一场 ： 字幕开
                var isOpenSubtitle = LocalDatabase.Setting.Read<bool>(LocalDatabase.Setting.SettingKey.SHOW_CAPTION, false);
                // 上一场
                var meetingId = LocalDatabase.Setting.Read(LocalDatabase.Setting.SettingKey.MEETING_ID, 000000000000L);
                LocalDatabase.Setting.Write(LocalDatabase.Setting.SettingKey.MEETING_ID, GlobalMeetingInfo.Meeting.MeetingId);
                Log.Debug($"上一场会议是否开了字幕：{isOpenSubtitle}，会议ID：{meetingId}，是否当前会议：{meetingId == GlobalMeetingInfo.Meeting.MeetingId}");

                // 会议晚加入（网络异常，进入房间可能会失败），做个逻辑，只在同一会议重进情况下开启字幕
                if (isOpenSubtitle && meetingId == GlobalMeetingInfo.Meeting.MeetingId)
                {
                    CommandController.ControlCaption(true, false);
                }

                LocalDatabase.Setting.Write(LocalDatabase.Setting.SettingKey.MEETING_ID, GlobalMeetingInfo.Meeting.MeetingId);
            }
            else
            {
                // 重连进会
                IDataController.GetInstance().SendMapEvent(IDateCode.E3000001, null);
                // On a reconnect, captions are sent an off command when they are not open locally.
                if (!GlobalMeetingInfo.IsOpenCaption)
                {
                    CommandController.ControlCaption(false, false);
                }
            }

            // The dialog and tip work is queued to the UI dispatcher without waiting, because this
            // handler is raised off the UI thread.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (TopTipsDialog.GetInstance().Contains("服务异常，正在连接…"))
                {
                    TopTipsDialog.GetInstance().RemoveTips("服务异常，正在连接…");
                }

                if (TopTipsDialog.GetInstance().Contains("网络异常，正在连接…"))
                {
                    // 在候场室才把这个移除
                    if (MainWindow.Instance().IsShowWaitingRoom())
                    {
                        TopTipsDialog.GetInstance().RemoveTips("网络异常，正在连接…");
                    }
                }


                if (RtcConnectFailDialog.instance != null && RtcConnectFailDialog.instance.IsVisible)
                {
                    RtcConnectFailDialog.instance.Hide();
                }

                if (EnterRoomFailDialog2.instance != null && EnterRoomFailDialog2.instance.IsVisible)
                {
                    EnterRoomFailDialog2.instance.Hide();
                }


                // 恢复声音，处于候场室时不发送
                if (!MainWindow.Instance().IsShowWaitingRoom())
                {
                    // Re-sends the local microphone state as SOUND_SWITCH on/off after each open,
                    // except in the waiting room.
                    var commandArgs = new CommandArgs
                    {
                        command = "SOUND_SWITCH",
                        data = new { status = XrtcWrapper.XRTCRoomInfos.LocalAudioStarted ? "on" : "off" }
                    };
                    CommandController.SendCommand(commandArgs);
                }
            });
        }

        // 重连
        private async Task Reconnect(bool showTips = false)
        {
            Log.Info("WebSocket prepare reconnect");
            // The lock covers only the check-and-set of _isConnecting. The waits and the network
            // call below run outside it.
            Monitor.Enter(_lockPad); // 加锁
            Log.Info("WebSocket prepare reconnect...");
            try
            {
                if (_isConnecting)
                {
                    Log.Info("WebSocket is connecting...");
                    return;
                }

                _isConnecting = true; // 标记WebSocket正在连接中
            }
            finally
            {
                Monitor.Exit(_lockPad); // 释放锁
            }

            // The disconnected status is raised on every call that gets past the in-flight check,
            // even when reconnecting turns out to be disallowed.
            MessageEvents.RaiseOnNotifyInfoRtcConnectionStatus(false);

            // 判断是否允许重连
            if (!AllowReConnect)
            {
                Log.Info("WebSocket reconnection not allowed");
                _isConnecting = false; // 标记WebSocket不再连接中
                return;
            }

            // 判断是否正在关闭连接
            if (RtcMessageController.IsClosing)
            {
                Log.Info("正在关闭连接，不重连");
                _isConnecting = false; // 标记WebSocket不再连接中
                return;
            }

            Interlocked.Increment(ref _reconnectAttempts);

            // 判断重连次数是否超过最大值
            if (_reconnectAttempts > MaxReconnectAttempts)
            {
                Log.Debug($"WebSocket reconnection attempts exceed the limit，reconnectAttempts:{_reconnectAttempts},MaxReconnectAttempts：{MaxReconnectAttempts}");

                // 判断是否已经弹出了EnterRoomFailDialog或者EnterRoomFailDialog2
                if (EnterRoomFailDialog.instance != null && EnterRoomFailDialog.instance.IsVisible)
                {
                    Log.Debug("已经弹出了EnterRoomFailDialog");
                    _isConnecting = false; // 标记WebSocket不再连接中
                    return;
                }

                // If either enter-room failure dialog is already visible, it ends here without
                // touching _retryCount.
                if (EnterRoomFailDialog2.instance != null && EnterRoomFailDialog2.instance.IsVisible)
                {
                    Log.Debug("已经弹出了EnterRoomFailDialog2");
                    _isConnecting = false; // 标记WebSocket不再连接中
                    return;
                }

                // Example: on the first overflow _retryCount is 0, so it becomes 1 and
                // connection-lost is raised. On the next overflow it is 1, so the leave dialog is
                // shown.
                if (_retryCount == 1)
                {
                    // 显示进会失败弹窗
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        if (TopTipsDialog.GetInstance().Contains("服务异常，正在连接…"))
                        {
                            TopTipsDialog.GetInstance().RemoveTips("服务异常，正在连接…");
                        }

                        // 弹出可以退出弹窗
                        var dialog = EnterRoomFailDialog2.GetInstance();
                        var tipsText = "服务异常，请稍后重试";

                        // 如果当前处于候场室
                        if (MainWindow.Instance().IsShowWaitingRoom())
                        {
                            // The network-error text is chosen only in the waiting room, and only
                            // when the OS reports no network available.
                            tipsText = NetworkInterface.GetIsNetworkAvailable() ? "服务异常，请稍后重试" : "网络异常，请稍后重试";
                        }

                        dialog.SetTips(tipsText);
                        dialog.Owner = MainWindow.Instance();
                        dialog.Topmost = true;
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        dialog.ShowDialog(() =>
                        {
                            RtcMessageController.NotifyElectronJoinMeetingFail();
                            RtcMessageController.IsClosing = true;
                            RtcMessageController.CloseWebsocketClient();
                            InternalEvents.TriggerMainWindowClose(Utils.ErrorCode.LeaveEnterRoomFail);
                        });
                    });
                }
                else
                {
                    Interlocked.Increment(ref _retryCount);
                    // 发布重连失败事件
                    MessageEvents.OnNtyRtcConnectionLost();
                }

                _isConnecting = false; // 标记WebSocket不再连接中
                return;
            }

            Log.Info($"Reconnecting...reconnectAttempts:{_reconnectAttempts},MaxReconnectAttempts：{MaxReconnectAttempts}");
            // The first attempt connects at once. Attempts 2 to 12 each wait 5 s first.
            if (_reconnectAttempts > 1)
            {
                // 延迟重连
                await Task.Delay(TimeSpan.FromSeconds(5));
            }

            try
            {
                // Asks for a fresh token before reconnecting. Failures here are only logged, and
                // the connect below still runs.
                var msg = await RtcMessageController.GetRtcTokenAsync();
                if (msg != null)
                {
                    switch (msg.retcode)
                    {
                        case "000000":
                        {
                            // 获取xrtc最新token，用于再次重连
                            var token = (string)msg.biz["token"];
                            RtcMessageController.RtcUrlParam.token = token;
                            break;
                        }
                        case "100257":
                            // 用户登录过期，退出会议
                            Log.Warn("Not logged in and not authorized to access，retcode:" + msg.retcode + "," + msg.desc);
                            InternalEvents.TriggerMainWindowClose(Utils.ErrorCode.UserSessionExpired);
                            break;
                        case "100258":
                            // 会议已结束，退出会议
                            Log.Warn("The meeting has ended，retcode:" + msg.retcode + "," + msg.desc);
                            InternalEvents.TriggerMainWindowTopTipChanged("会议已结束", 3);
                            // Shows the meeting-ended tip for 3 s before closing the main window.
                            await Task.Delay(TimeSpan.FromSeconds(3));
                            InternalEvents.TriggerMainWindowClose(Utils.ErrorCode.MeetingEnded);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("WebSocket Reconnect get token failed: " + e.Message, e);
                if (e.InnerException != null)
                {
                    Log.Error("InnerException： " + e.InnerException.Message);
                }
            }
            finally
            {
                // Runs after every token outcome, including the expired and ended cases.
                // reconnection=true is added once a first open has succeeded.
                _url = RtcUrlParam.GetUrl(RtcMessageController.RtcUrlParam) + (_isFirstEstablishingConnection ? "" : "&reconnection=true");
                ConnectWebSocket();
                // 错误反馈
                await Task.Delay(TimeSpan.FromSeconds(5));
                // 为什么要延迟再判断是否连接成功？因为连接（ConnectWebSocket）操作是异步进行的，需要正常情况下要等待若干秒后才可以用WebSocket
                if (!IsWebSocketConnected() && AllowReConnect)
                {
                    // Runs about 5 s after connecting, if the socket is still not open and
                    // reconnecting is still allowed. Dispatcher.Invoke blocks this task until the
                    // UI check finishes.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The reconnecting tip is shown only when none of the three failure
                        // dialogs is visible, so a tip is not stacked on a dialog.
                        if ((EnterRoomFailDialog.instance == null || !EnterRoomFailDialog.instance.IsVisible) && (EnterRoomFailDialog2.instance == null || !EnterRoomFailDialog2.instance.IsVisible) && (RtcConnectFailDialog.instance == null || !RtcConnectFailDialog.instance.IsVisible))
                        {
                            var tipMsg = "服务异常，正在连接…";
                            if (MainWindow.Instance().IsShowWaitingRoom())
                            {
                                tipMsg = NetworkInterface.GetIsNetworkAvailable() ? "服务异常，正在连接…" : "网络异常，正在连接…";
                            }

                            InternalEvents.TriggerMainWindowTopTipChanged(tipMsg, 3, 2);
                        }
                        else
                        {
                            Log.Debug("已展示网络异常弹框，不展示服务异常了");
                        }
                    });
                }
            }
        }


        public void SendTextMessage(string message)
        {
            // Messages are silently dropped while the socket is not open. Nothing is queued for
            // later.
            if (IsWebSocketConnected())
            {
                MessageSendThreadPool.QueueWorkItem((() =>
                {
                    try
                    {
                        // Runs on the shared pool. Errors are only logged, and the message is not
                        // retried.
                        _webSocket.Send(message);
                    }
                    catch (Exception e)
                    {
                        Log.Error("SendText error: " + e.Message, e);
                        if (e.InnerException != null)
                        {
                            Log.Error("InnerException： " + e.InnerException.Message);
                        }
                    }
                }));
            }
        }

        public void SendBinaryMessage(byte[] data)
        {
            //两种情况：连接成功，本地没开麦克风
            if (IsWebSocketConnected() && !XRTCRoomInfos.LocalAudioMuted)
            {
                // Binary data, such as microphone audio, is also dropped while local audio is
                // muted.
                MessageSendThreadPool.QueueWorkItem((() =>
                {
                    try
                    {
                        // The state is checked again because it can change between queueing and
                        // running.
                        if (IsWebSocketConnected())
                        {
                            _webSocket.Send(data, 0, data.Length);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error("SendBinaryMessage error: " + e.Message, e);
                        if (e.InnerException != null)
                        {
                            Log.Error("InnerException： " + e.InnerException.Message);
                        }
                    }
                }));
            }
        }

        // 每隔5s发送ping消息
        private void SendPingTask()
        {
            // 5 × 1000 = 5000 ms. System.Timers.Timer repeats by default, so this fires every 5 s
            // until disposed.
            _pingTimer = new Timer(PingIntervalSeconds * 1000);
            _pingTimer.Elapsed += (sender, e) =>
            {
                // While the socket is not open, a tick is skipped but the timer keeps running.
                // Pings resume after a reconnect.
                if (!IsWebSocketConnected())
                {
                    return;
                }

                //记录ping
                NetworkQualityUtil.RecordTimestampPing();
                //发送ping
                const string pingMessage = "{\"command\": \"PING\"}";
                // The timestamp is recorded before sending, so a later reply can be timed against
                // it.
                SendTextMessage(pingMessage);
            };
            _pingTimer.Start();
        }

        public bool IsWebSocketConnected()
        {
            // Only Open counts as connected. A null socket, Connecting, Closing and Closed all
            // return false.
            return _webSocket?.State == WebSocketState.Open;
        }

        public void Disconnect()
        {
            // AllowReConnect is left unchanged. The resulting Closed event still calls Reconnect
            // unless AllowReConnect is false or IsClosing is set.
            MessageEvents.RaiseOnNotifyInfoRtcConnectionStatus(false);
            _webSocket?.CloseAsync();
            Log.Info("WebSocket disconnected");
        }

        public bool AllowReConnect { get; set; }

        public void Dispose()
        {
            // Closes a socket that is not yet closed, then stops the ping timer. It does not
            // unsubscribe from the static event; Release does that.
            if (_webSocket != null && _webSocket.State != WebSocketState.Closed)
            {
                _webSocket.Close();
            }

            _pingTimer?.Dispose();
        }

        // 释放资源
        public void Release()
        {
            // Must be called to drop the static event subscription. Otherwise a later reconnect
            // event still reaches this instance.
            InternalEvents.OnWebSocketSharpClientReconnect -= InternalEventsOnWebSocketSharpClientReconnect;
        }

        /// <summary>
        /// Guards _isConnecting in Reconnect. It is distinct from _connectLockPad.
        /// </summary>
        private readonly object _lockPad = new object();
        /// <summary>
        /// True until the first successful open. It selects the first-open path, the E3000000 event
        /// and whether the URL carries reconnection=true.
        /// </summary>
        private volatile bool _isFirstEstablishingConnection = true;
        private readonly object _connectLockPad = new object();
    }
}
