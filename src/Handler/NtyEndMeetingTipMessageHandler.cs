/*
 * Shows the end-of-meeting warning: it sets the showing-dialog flag, reads the warning text and
 * countdown from the message, and queues UI-thread work that sets up and opens the singleton
 * warning dialog.
 */
using System;
using log4net;
using Newtonsoft.Json;
using lansaTor.Controllers;
using lansaTor.TipsModule;
using lansaTor.Common.Utils;

namespace lansaTor.Handler
{
    public class NtyEndMeetingTipMessageHandler : IMessageHandler
    {
        private static readonly object LockObject = new object();
        private static NtyEndMeetingTipMessageHandler _instance = null;
        private NtyEndMeetingTipMessageHandler()
        {

        }

        public static NtyEndMeetingTipMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }
            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new NtyEndMeetingTipMessageHandler();
                }
            }

            return _instance;
        }
        public async void ProcessMessage(EventArgs eventArgs)
        {
            GlobalMeetingInfo.IsShowingEndMeetingDialog = true;
            MessageEventArgs parsedEventArgs = (MessageEventArgs)eventArgs;
            string warnMessage = parsedEventArgs.data.warnMessage;
            int warnTime = parsedEventArgs.data.warnTime;
            // Window properties must be set on the dispatcher thread; InvokeAsync queues the work
            // and returns without waiting for it to run.
            System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                WarnEndMeetingDialog warnEndMeetingDialog = WarnEndMeetingDialog.GetInstance();
                // A repeat notice while the dialog is open changes nothing, so a running countdown
                // is not restarted.
                if (!warnEndMeetingDialog.IsVisible)
                {
                    warnEndMeetingDialog.Topmost = true;
                    warnEndMeetingDialog.Countdown = warnTime;
                    // Turns a printf-style placeholder into composite-format form, e.g. "ends in
                    // %s min" becomes "ends in {0} min".
                    warnEndMeetingDialog.Msg = warnMessage.Replace("%s", "{0}");
                    warnEndMeetingDialog.StartCountdown();
                    warnEndMeetingDialog.ShowWindow();
                }
            });
        }
    }
}
