/*
 * Applies a screen-watermark switch notice: it stores whether the watermark is on and shows a
 * main-window tip saying the host turned it on or off.
 */
using System;
using Newtonsoft.Json;
using log4net;
using lansaTor.Controllers;
using lansaTor.Common.Utils;
namespace lansaTor.Handler
{
    public class NtySwitchScreenWatermarkStatusMessageHandler : IMessageHandler
    {
        /**
        *日志类
        */
        private static readonly ILog _log = LogManager.GetLogger(typeof(NtySwitchScreenWatermarkStatusMessageHandler));

        private static readonly object lockObject = new object();
        private static NtySwitchScreenWatermarkStatusMessageHandler instance=null;
        private NtySwitchScreenWatermarkStatusMessageHandler()
        {
        }

        /// <summary>
        /// This uses the same double-checked pattern with the fast path nested, so the lock is
        /// entered only while no instance exists.
        /// </summary>
        public static NtySwitchScreenWatermarkStatusMessageHandler GetInstance()
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new NtySwitchScreenWatermarkStatusMessageHandler();
                    }
                }
            }
            return instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            MessageEventArgs parsedEventArgs = (MessageEventArgs)eventArgs;
            string switchStatus = parsedEventArgs.data.switchStatus;
            GlobalMeetingInfo.Meeting.ScreenWatermark = (switchStatus == "start");
            // The tip is chosen from the value just stored, so any status other than exactly
            // "start" shows the turned-off message.
            InternalEvents.TriggerMainWindowTopTipChanged(GlobalMeetingInfo.Meeting.ScreenWatermark ? "主持人已开启屏幕水印" : "主持人已关闭屏幕水印", 3);

        }
    }
}
