/*
 * Keeps one meeting's RTC WebSocket link in static state. ConnectAsync reads the shared
 * RtcUrlParam, caches its meeting id and sid, and opens a RtcWebSocketNetClient that the later
 * methods share. Two HTTP helpers turn the same WebSocket URL into an http(s) host to fetch a
 * token and the remaining trans duration. Incoming frames are parsed, logged and raised as events,
 * while outgoing text and audio are dropped when the socket is down. ConnectAsync must run first,
 * because the other methods read the cached ids and the client it creates.
 */
using lansaTor.Common.Utils;
using lansaTor.Utils;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Web;

namespace lansaTor.Controllers
{
    class RtcMessageController
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RtcMessageController));

        /// <summary>
        /// Replaced on every ConnectAsync call and null before the first one, which the send, close
        /// and check methods test for.
        /// </summary>
        public static RtcWebSocketNetClient WebSocketClient;
        /// <summary>
        /// Must be set before ConnectAsync and the two HTTP methods, which read its url, meetingId,
        /// sid and bizId.
        /// </summary>
        public static RtcUrlParam RtcUrlParam { get; set; }

        /// <summary>
        /// Cached by ConnectAsync and used in the token URLs and in every log line of this class.
        /// </summary>
        private static Int64 _meetingId;
        private static string _sid;

        /// <summary>
        /// Reset to false by ConnectAsync and never read inside this class.
        /// </summary>
        public static bool IsClosing { get; set; }

        /// <summary>
        /// Every member is static, so the private constructor stops instances from being made.
        /// </summary>
        private RtcMessageController()
        {
        }

        /// <summary>
        /// Contains no await, so it finishes as soon as ConnectWebSocket returns; whether the
        /// socket is open by then depends on that client.
        /// </summary>
        internal static async Task ConnectAsync()
        {
            IsClosing = false;
            string url = RtcUrlParam.GetUrl(RtcUrlParam);

            _meetingId = RtcUrlParam.meetingId;
            _sid = RtcUrlParam.sid;

            Log.Info("Start connecting to RTC service:" + url);
            WebSocketClient = new RtcWebSocketNetClient(url);
            WebSocketClient.ConnectWebSocket();

        }
        /// <summary>
        /// Sends Electron a fail result for entering the meeting, carrying the RTC connection error
        /// code and description.
        /// </summary>
        public static void NotifyElectronJoinMeetingFail()
        {
            CommandController.SendCommandToElectronServer(new CommandArgs()
            {
                command = "Notify_Enter_Meeting",
                data = new
                {
                    result = "fail",
                    errorcode = ErrorCode.RtcServiceConnectionException.Code,
                    cause = ErrorCode.RtcServiceConnectionException.Description
                }
            }, true);
        }
        /// <summary>
        /// Returns the parsed token response, or null when building the URL, the request or the
        /// parsing throws, so callers must check for null.
        /// </summary>
        internal static async Task<ApiResponse> GetRtcTokenAsync()
        {
            try
            {
                UriBuilder builder = new UriBuilder(RtcUrlParam.url);

                if (builder.Scheme == "wss")
                {
                    builder.Scheme = "https";
                }
                else if (builder.Scheme == "ws")
                {
                    builder.Scheme = "http";
                }

                string urlHost = builder.Scheme + "://" + builder.Host + ":" + builder.Port.ToString();

                string tokenUrl = null;
                Dictionary<string, string> headers = null;
                // With a JWT the third-party endpoint and a Bearer header are used; without one
                // the app endpoint is used with session and biz headers.
                if (GlobalMeetingInfo.RpcParam.jwtToken != null)
                {
                    tokenUrl = $"{urlHost}/L1_mtp/third-party/getToken?mid={_meetingId}";
                    headers = new Dictionary<string, string>
                    {
                        {"Authorization", "Bearer "+ GlobalMeetingInfo.RpcParam.jwtToken },
                        {"X-Biz-Ver", "1.9.0009" }
                    };
                }
                else
                {
                    tokenUrl = $"{urlHost}/L1_mtp/app/getToken?mid={_meetingId}";
                    headers = new Dictionary<string, string>
                    {
                        {"X-Session-Id",_sid},
                        {"X-Biz-Id",RtcUrlParam.bizId}
                    };
                }
                // Both base URLs already hold "?mid=", so "&t=" is appended, and the tick count
                // makes each request URL distinct.
                tokenUrl = $"{tokenUrl}&t={DateTime.Now.Ticks}";
                // Only header names are logged, so the bearer token and session id stay out of the
                // log.
                Log.Info($"GetRtcToken start, tokenUrl: {tokenUrl}, headers:{string.Join(",", headers.Keys)}");

                var result = await HttpHelper.HttpGetAsync(tokenUrl, null, headers);

                Log.Info($"GetRtcToken success, meetingId: {_meetingId}, result length:{result?.Length}");

                // Deserialization happens inside the try, so a response that does not fit
                // ApiResponse also ends in the catch and returns null.
                return result.ToEntity<ApiResponse>();
            }
            catch (Exception ex)
            {
                Log.Error($"GetRtcToken error:{ex.Message}，meetingId:{_meetingId}", ex);
                if (ex.InnerException != null)
                {
                    Log.Error("GetRtcToken InnerException ： " + ex.InnerException.Message);
                }
            }

            return null;
        }


        /// <summary>
        /// Despite its name this call is synchronous and blocks on HttpGet, and it always sends the
        /// session headers with no JWT branch.
        /// </summary>
        internal static ApiResponse GetRemainTransDurationAsync()
        {
            try
            {
                UriBuilder builder = new UriBuilder(RtcUrlParam.url);

                if (builder.Scheme == "wss")
                {
                    builder.Scheme = "https";
                }
                else if (builder.Scheme == "ws")
                {
                    builder.Scheme = "http";
                }

                string urlHost = builder.Scheme + "://" + builder.Host + ":" + builder.Port.ToString();

                string url = $"{urlHost}/L1_mtp/app/remain/trans/duration?mid={_meetingId}";
                Dictionary<string, string> headers = new Dictionary<string, string>
                    {
                        {"X-Session-Id",_sid},
                        {"X-Biz-Id",RtcUrlParam.bizId}
                    };


                var result = HttpHelper.HttpGet(url, null, headers);

                // Unlike the token call, the whole response body is written to the log.
                Log.Info($"GetRemainTransDurationAsync, meetingId: {_meetingId}, result:{result}");

                return result.ToEntity<ApiResponse>();
            }
            catch (Exception ex)
            {
                Log.Error($"GetRemainTransDurationAsync error:{ex.Message}，meetingId:{_meetingId}", ex);
                if (ex.InnerException != null)
                {
                    Log.Error("InnerException ： " + ex.InnerException.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Websocket通道消息输入
        /// </summary>
        /// <param name="message"></param>
        internal static void OnWebSocketMessageReceived(string message)
        {
            try
            {
                // Parsed as dynamic, so a missing field reads as null, and JSON that does not
                // parse throws into the catch below.
                var msg = JsonConvert.DeserializeObject<dynamic>(message);

                // A frame with an action is only logged and is never raised as an event.
                if (msg.action != null)
                {
                    if ((string) msg.action.ToString() == "started")
                    {
                        Log.Info($"WebSocket connection established, received first message:{message}，meetingId:{_meetingId}");
                    }
                    // 不需要处理action=started的消息
                }
                else
                {
                    string command = msg.command?.ToString();
                    // A frame with neither action nor command is logged as an error and dropped.
                    if (command == null)
                    {
                        Log.Error($"Unrecognized instruction message，meetingId:{_meetingId}");
                        return;
                    }

                    // These two commands skip the debug log, but like every other command they are
                    // still raised below.
                    if (!command.Equals("MESSAGE") && !command.Equals("PONG"))
                    {
                        Log.Debug($"Received message as:{message}，meetingId:{_meetingId}");
                    }
                    // Subscribers get the raw string and must parse it again.
                    MessageEvents.RaiseOnNotifyInfo(message);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Parse message content and trigger event logic error:{ex.Message},meetingId:{_meetingId},Received message as:{message}", ex);
            }
        }

        internal static void SendTextMessageToServer(string message, bool showTips)
        {
            try
            {
                // With no client the message is dropped without a log entry or a tip.
                if (WebSocketClient == null)
                {
                    return;
                }

                if (!WebSocketClient.IsWebSocketConnected())
                {
                    Log.Debug("start to sendCommand，command:" + message + " failed: rtc未连接");

                    // When showTips is false a send on a closed socket is only logged at debug
                    // level.
                    if (!showTips)
                    {
                        return;
                    }
                    string tipStr;
                    // The first text is shown when any network interface is available and the
                    // second when none is, so the tip separates a service fault from a local
                    // network fault.
                    tipStr = NetworkInterface.GetIsNetworkAvailable() ? "服务异常，请稍后重试" : "网络异常，请检查网络设置";
                    InternalEvents.TriggerMainWindowTopTipChanged(tipStr, 3, 0);
                    return;
                }

                WebSocketClient.SendTextMessage(message);
            }
            catch (Exception e)
            {
                Log.Error($"WebSocket failed to send message:{e.Message}，meetingId:{_meetingId}", e);
            }
        }

        internal static void SendAudioDataToServer(byte[] audioData)
        {
            try
            {
                // Audio frames are dropped silently when there is no open connection, and nothing
                // is queued for later.
                if (WebSocketClient == null || !WebSocketClient.IsWebSocketConnected())
                {
                    return;
                }

                WebSocketClient.SendBinaryMessage(audioData);
            }
            catch (Exception e)
            {
                Log.Error($"WebSocket failed to send audio data: {e.Message}，meetingId:{_meetingId}", e);
            }
        }

        /// <summary>
        /// Reconnects are turned off before any release or disconnect, so the client stays down
        /// after this call; release also calls Release before the connected check.
        /// </summary>
        internal static void CloseWebsocketClient(bool release = false)
        {
            Log.Info($"Close websocket connection，meetingId:{_meetingId}");
            try
            {
                if (WebSocketClient != null)
                {
                    WebSocketClient.AllowReConnect = false;
                    if (release)
                    {
                        WebSocketClient.Release();
                    }

                    if (WebSocketClient.IsWebSocketConnected())
                    {
                        WebSocketClient.Disconnect();
                        Log.Debug("websocket close success");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"WebSocket close failed : {e.Message}，meetingId:{_meetingId}", e);
            }
        }



        /// <summary>
        /// Per its log text this runs after an xrtc reconnect and flips the socket: a closed client
        /// gets a reconnect request, an open one is disconnected.
        /// </summary>
        internal static void CheckWsState()
        {
            try
            {
                if (WebSocketClient != null)
                {
                    if (!WebSocketClient.IsWebSocketConnected())
                    {
                        Log.Debug("xrtc重连后需要重新连接rtc");

                        // The reconnect event runs on the thread pool so the caller is not
                        // blocked; its own exceptions are caught and logged at info level, and
                        // TaskExceptionTrap gets the task.
                        TaskExceptionTrap.LogExceptions(Task.Run(() =>
                        {
                            try
                            {
                                InternalEvents.TriggerWebSocketSharpClientReconnect();
                            }
                            catch (Exception ex)
                            {
                                Log.Info("xrtc重连出错：" + ex.Message);
                            }
                        }));
                    }
                    else
                    {
                        Log.Debug("xrtc重连后需要断开一次rtc");
                        // Disconnects the open client; whether it comes back depends on the
                        // client's AllowReConnect flag, which only CloseWebsocketClient clears
                        // here.
                        WebSocketClient.Disconnect();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"CheckWsState failed : {e.Message}，meetingId:{_meetingId}", e);
            }
        }
    }

}
