/*
 * Reacts to a reply that lists attendees before screen watermarking is switched on. On the calling
 * thread, the names of attendees whose kick value is 1 are joined into one string. The UI thread
 * then either sends the command that starts the watermark, when no name was gathered, or opens a
 * modal confirm dialog showing those names. GetInstance hands out one shared instance.
 */
using lansaTor.Controllers;
using lansaTor.TipsModule;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;

namespace lansaTor.Handler
{
    public class RspScreenWatermarkEffectiveUserMessageHandler : IMessageHandler
    {
        private static RspScreenWatermarkEffectiveUserMessageHandler _instance = null;

        private static readonly object LockObject = new object();

        private RspScreenWatermarkEffectiveUserMessageHandler()
        {
        }

        /// <summary>
        /// Once the instance is set, it is returned without locking; the lock and the second null
        /// check let only one caller construct it.
        /// </summary>
        public static RspScreenWatermarkEffectiveUserMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }

            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new RspScreenWatermarkEffectiveUserMessageHandler();
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            var messageEventArgs = (MessageEventArgs)eventArgs;
            dynamic data = messageEventArgs.data;

            var attendees = data["oldVersionAttendees"];

            var names = "";
            // Attendees whose kick is not 1 are skipped, and a separator is added only after names
            // is already nonempty, so kicked attendees A and B give "A、B".
            foreach (var attendee in attendees)
            {
                if ((int)attendee["kick"] == 1)
                {
                    if (!string.IsNullOrEmpty(names))
                    {
                        names += "、";
                    }
                    string name = attendee["name"];
                    if (!string.IsNullOrEmpty(name))
                    {
                        names += name;
                    }
                }
            }

            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // No kicked attendee with a name was found, so the start command is sent at once
                // without asking the user.
                if (string.IsNullOrEmpty(names))
                {
                    CommandController.SendCommand(new CommandArgs
                    {
                        command = "SWITCH_SCREEN_WATERMARK_STATUS",
                        data = new
                        {
                            status = "start"
                        }
                    }, true);
                }
                else
                {
                    var watermarkConfirmDialog = new WatermarkConfirmDialog();
                    // The dialog is owned by and centred on the main window only when that window
                    // is visible; otherwise it centres on the screen, and Topmost keeps it in
                    // front either way.
                    if (MainWindow.Instance().IsVisible)
                    {
                        watermarkConfirmDialog.Owner = MainWindow.Instance();
                        watermarkConfirmDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    else
                    {
                        watermarkConfirmDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    watermarkConfirmDialog.Topmost = true;
                    watermarkConfirmDialog.Init(names);
                    watermarkConfirmDialog.ShowDialog();
                }
            });
        }
    }
}
