/*
 * Holds one static websocket client to the Electron app on a fixed local address. It parses
 * incoming JSON messages and passes command messages on as events, and it sends text or closes the
 * connection on request. ConnectAsync must run before SendTextMessageToServer has any effect;
 * until then, sends are dropped. OnWebSocketMessageReceived is the inbound entry point: messages
 * carrying an action field are status notices, and all other messages are commands passed to
 * MessageEvents.RaiseOnNotifyInfo as raw text.
 */
using System;
using lansaTor.Common.Utils;
using log4net;
using Newtonsoft.Json;

namespace lansaTor.Controllers
{
    class ElectronAppMessageController
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ElectronAppMessageController));

        /// <summary>
        /// Null until the first ConnectAsync call, and replaced on each later call.
        /// </summary>
        private static IElectronWebSocket _webSocketClient;

        /// <summary>
        /// A private constructor means the class is used only through its static members.
        /// </summary>
        private ElectronAppMessageController()
        {
        }

        /// <summary>
        /// websocket的连接不能放到构造里去快速响应
        /// </summary>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task ConnectAsync()
        {
            ElectronAppMessageController.Log.Info($"Electron Start connecting to RTC service:ws://127.0.0.1:4673");
            // A new client is created on each call and stored before the connect is awaited, so
            // sends made while connecting go to this client.
            _webSocketClient = new ElectronWebSocketNetClient($"ws://127.0.0.1:4673");
            //这个连接是一个异步操作，需要等待WebSocket连接的建立
            await _webSocketClient.ConnectWebSocket();
        }

        public static void OnWebSocketMessageReceived(string message)
        {
            try
            {
                #region 解析接收文本消息
                var data = JsonConvert.DeserializeObject<dynamic>(message);
                // Messages with an action field are status notices; only "started" is logged, and
                // no event is raised for any of them.
                if (data.action != null)
                {
                    //第一次先收到文本消息
                    if (string.Equals((string)data.action.ToString(), "started"))
                    {
                        ElectronAppMessageController.Log.Info("Electron client log:WebSocket connection established, received first message:" + message);
                    }
                }
                else
                {
                    string command = data.command.ToString();
                    if (command == null)
                    {
                        ElectronAppMessageController.Log.Error("Electron client log:Unrecognized instruction message");
                        return;
                    }
                    // MESSAGE and PONG are not logged while every other command is, but every
                    // command, logged or not, is raised below.
                    if (!(command.Equals("MESSAGE") || command.Equals("PONG")))
                    {
                        ElectronAppMessageController.Log.Info("Electron Received message as:" + message);
                    }
                    // Listeners receive the original JSON string, not the parsed object.
                    MessageEvents.RaiseOnNotifyInfo(message);
                }
                #endregion
            }
            catch (Exception e)
            {
                // Any parse or handler error is logged together with the raw message and is not
                // rethrown.
                ElectronAppMessageController.Log.Error("Electron client log:Parse message content and trigger event logic error:" + e.Message + ",Received message as:" + message, e);
            }
        }

        /// <summary>
        /// 文本消息发送给到服务器： 显示-标题模式 | 显示-底栏模式 | 关闭 | 获取字幕配置信息
        /// </summary>
        /// <param name="message"></param>
        internal static void SendTextMessageToServer(string message, bool enablePrintLog = true)
        {
            try
            {
                // If ConnectAsync has not run yet, the null-conditional drops the message without
                // an error.
                _webSocketClient?.SendText(message, enablePrintLog);
            }
            catch (Exception e)
            {
                if (enablePrintLog)
                {
                    ElectronAppMessageController.Log.Error("Electron client log:WebSocket failed to send message:" + e.Message, e);
                }
            }
        }

        /// <summary>
        /// 关闭websocket
        /// </summary>
        internal static void CloseWebsocketClient()
        {
            ElectronAppMessageController.Log.Info("Electron client log:Close websocket connection");
            try
            {
                // Returns early when the connection is down and skips Disconnect; the finally log
                // still runs.
                if (!_webSocketClient.IsWebSocketConnected())
                {
                    return;
                }
                //关闭websocket
                _webSocketClient.Disconnect();
                ElectronAppMessageController.Log.Debug("websocket close success");
            }
            catch (Exception e)
            {
                ElectronAppMessageController.Log.Error("Electron client log:WebSocket close failed : " + e.Message, e);
            }
            finally
            {
                ElectronAppMessageController.Log.Info("Electron client log:reset connect Info");
            }
        }
    }
}
