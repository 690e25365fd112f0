/*
 * Builds named command payloads for subtitles, translation language, attendee subtitle access and
 * network quality, and serializes them with CommandArgs.ToJson. It sends them to the RTC server
 * through RtcMessageController. Separate entry points send raw audio bytes to that server and
 * forward commands to the local Electron app through ElectronAppMessageController. Each specific
 * command helper goes through SendCommand with its default ignoreError, so its failures are logged
 * and not rethrown.
 */
using lansaTor.Common.Utils;
using log4net;
using System;

namespace lansaTor.Controllers
{
    /// <summary>
    /// Wraps commands as JSON. Send failures are logged and swallowed, so callers never see an
    /// exception, unless they pass ignoreError: false.
    /// </summary>
    public static class CommandController
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CommandController));

        /// <summary>
        /// 给Server服务端发送文本指令
        /// </summary>
        /// <param name="commandArgs"></param>
        /// <param name="showTips"></param>
        /// <param name="ignoreError">false: a send failure is logged and rethrown to the caller</param>
        public static void SendCommand(CommandArgs commandArgs, bool showTips = false, bool ignoreError = true)
        {
            try
            {
                // Serialization runs inside the try, so a ToJson failure is handled the same way
                // as a send failure.
                var message = commandArgs.ToJson();
                CommandController.Log.Info("start to sendCommand，command:" + message);
                RtcMessageController.SendTextMessageToServer(message, showTips);
            }
            catch (Exception e)
            {
                CommandController.Log.Error("Failed to send text message to the server: " + e.Message, e);
                if (!ignoreError)
                {
                    // A bare throw keeps the original stack trace for callers that opted in.
                    throw;
                }
            }
        }

        /// <summary>
        /// 发送命令语音数据
        /// </summary>
        /// <param name="audioData"></param>
        public static void SendAudioData(byte[] audioData)
        {
            try
            {
                // Audio send failures are always logged and swallowed; this method has no rethrow
                // option.
                RtcMessageController.SendAudioDataToServer(audioData);
            }
            catch (Exception e)
            {
                CommandController.Log.Error("Failed to send audio message to the server: " + e.Message, e);
            }
        }

        /// <summary>
        /// 给Electron App 端发送指令：通过websocket发送
        /// </summary>
        /// <param name="commandArgs"></param>
        /// <param name="enablePrintLog"></param>
        public static void SendCommandToElectronServer(CommandArgs commandArgs, bool enablePrintLog = true)
        {
            try
            {
                var message = commandArgs.ToJson();
                // The flag gates this log line, the error log below and the sender's own logging,
                // so frequent messages can be sent without log entries.
                if (enablePrintLog)
                {
                    CommandController.Log.Info("start to sendCommand to Electron server，command:" + message);
                }
                ElectronAppMessageController.SendTextMessageToServer(message, enablePrintLog);
            }
            catch (Exception e)
            {
                if (enablePrintLog)
                {
                    CommandController.Log.Error("Failed to send text message to the  to Electron server: " + e.Message, e);
                }
            }
        }

        /// <summary>
        /// 是否打开字幕
        /// </summary>
        /// <param name="open"></param>
        /// <param name="showTips"></param>
        public static void ControlCaption(bool open, bool showTips = true)
        {
            // Sends command SWITCH_SUBTITLES with data.open; unlike SendCommand, showTips defaults
            // to true here.
            CommandArgs args = new CommandArgs()
            {
                command = "SWITCH_SUBTITLES",
                data = new {  open = open}
            };
            SendCommand(args, showTips);
        }

        /// <summary>
        /// 会议控制副屏是否允许参会人员打开
        /// </summary>
        /// <param name="open"></param>
        public static void AllowAttendeeOpen(bool open)
        {
            CommandArgs args = new CommandArgs()
            {
                command = "SWITCH_ATTENDEE_SUBTITLES",
                data = new { open = open }
            };
            // Always sends with tips shown.
            SendCommand(args, true);
        }

        /// <summary>
        /// 设置字幕翻译配置：CaptionTranslateLanguage
        /// 目标：1）是否打开翻译  2）翻译选择的语种
        /// </summary>
        /// <param name="open"></param>
        /// <param name="lang"></param>
        /// <param name="showTips"></param>
        public static void SetCaptionTranslateLanguageConfig(bool open, string lang, bool showTips = false)
        {
            CommandArgs args = null;
            // A null language is sent as an empty string, so the lang field is always present in
            // the payload.
            if (lang == null)
            {
                args = new CommandArgs()
                {
                    command = "SET_SUBTITLES_TRANSLATE_LANG",
                    data = new
                    {
                        open = open,
                        lang = ""
                    }
                };
            }
            else
            {
                args = new CommandArgs()
                {
                    command = "SET_SUBTITLES_TRANSLATE_LANG",
                    data = new
                    {
                        open = open,
                        lang = lang
                    }
                };
            }
            SendCommand(args, showTips);
        }

        /// <summary>
        /// 切换识别配置：SetCaptionOriginLanguageConfig
        /// 目标：切换字幕识别配置
        /// </summary>
        /// <param name="language"></param>
        /// <param name="showTips"></param>
        public static void SetCaptionOriginLanguageConfig(string language, bool showTips = false)
        {
            // The language string is passed through unchanged, including null.
            CommandArgs args = new CommandArgs()
            {
                command = "SET_SUBTITLES_LANG",
                data = new
                {
                    lang = language
                }
            };
            SendCommand(args, showTips);
        }

        /// <summary>
        /// 将网速统计上报给服务端
        /// </summary>
        /// <param name="downlink"></param>
        /// <param name="uplink"></param>
        public static void UploadNetworkQualityStatistics(int downlink, int uplink)
        {
            // Sent as command NETWORK_QUALITY with data.downlink and without tips.
            CommandArgs args = new CommandArgs()
            {
                command = "NETWORK_QUALITY",
                data = new
                {
                    downlink = downlink
                }
            };
            SendCommand(args, false);
        }
    }
}
