/*
 * Stores the screen watermark switch value from a reply on the shared meeting info, directly on
 * the thread that delivers the message.
 */
using lansaTor.Controllers;
using log4net;
using System;
using System.Windows;

namespace lansaTor.Handler
{
    public class RspScreenWatermarkSwitchMessageHandler : IMessageHandler
    {
        private static RspScreenWatermarkSwitchMessageHandler _instance = null;

        private static readonly object LockObject = new object();

        private RspScreenWatermarkSwitchMessageHandler()
        {
        }

        /// <summary>
        /// The lock and the second null check let only one caller create the shared instance.
        /// </summary>
        public static RspScreenWatermarkSwitchMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }

            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new RspScreenWatermarkSwitchMessageHandler();
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var messageEventArgs = (MessageEventArgs)eventArgs;
            dynamic data = messageEventArgs.data;

            string screenWatermarkSwitch = data["screenWatermarkSwitch"];

            // Only the exact string "1" turns the switch on; "0", any other text or null leaves it
            // false.
            GlobalMeetingInfo.Meeting.ScreenWatermarkSwitch = screenWatermarkSwitch == "1";
        }
    }
}
