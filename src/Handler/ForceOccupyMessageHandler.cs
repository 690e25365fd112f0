/*
 * Handles a message that forcibly removes this client from the meeting. The handler is a lazily
 * created singleton. It sends an OVER command carrying AccountLoggedInElsewhere's description,
 * turns off WebSocket reconnects, and shows the force-occupy dialog on the UI thread. After about
 * three seconds it closes the main window with the same error code.
 */
using lansaTor.Controllers;
using lansaTor.TipsModule;
using lansaTor.Utils;
using log4net;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace lansaTor.Handler
{
    public class ForceOccupyMessageHandler : IMessageHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ForceOccupyMessageHandler));

        private static ForceOccupyMessageHandler _instance;

        private static readonly object LockObject = new object();

        private ForceOccupyMessageHandler()
        {
        }

        /// <summary>
        /// Double-checked locking: the unlocked check serves the common case, and the check inside
        /// the lock stops two threads from each creating an instance.
        /// </summary>
        public static ForceOccupyMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }

            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new ForceOccupyMessageHandler();
                }
            }

            return _instance;
        }

        /// <summary>
        /// This is async void, so the caller gets control back at the first await and cannot await
        /// the close sequence.
        /// </summary>
        public async void ProcessMessage(EventArgs eventArgs)
        {
            var args = (MessageEventArgs)eventArgs;
            string reason = args.data["reason"];
            string type = args.data["type"];
            ErrorCode byReason = ErrorCode.AccountLoggedInElsewhere;
            // Only "create" maps to reason 1; any other value, including null, sends 2. The message
            // text always comes from AccountLoggedInElsewhere.
            CommandController.SendCommand(new CommandArgs
            {
                command = "OVER",
                data = new
                {
                    reason = (type == "create") ? 1 : 2,
                    error_info = byReason.Description
                }
            }, ignoreError: false);
            // Reconnects are switched off so that this client, now displaced, does not join the
            // session again.
            if (RtcMessageController.WebSocketClient != null)
            {
                RtcMessageController.WebSocketClient.AllowReConnect = false;
            }

            // The dialog is a WPF window, so it is built and shown on the dispatcher thread.
            // Awaiting here makes sure it is visible before the delay starts.
            await Application.Current.Dispatcher.InvokeAsync(delegate
            {
                ForceOccupyDialog instance = ForceOccupyDialog.GetInstance();
                instance.Msg.Text = ((type == "create") ? "会议室管理员已收回会议室使用权限" : "您已在其他设备加入会议，当前设备被移出会议");
                Log.Info(instance.Msg.Text);
                // Setting MainWindow as the owner keeps the dialog above it.
                instance.Owner = MainWindow.Instance();
                instance.Show();
            });
            // This gives the user three seconds to read the dialog before the main window closes.
            await Task.Delay(TimeSpan.FromSeconds(3.0));
            InternalEvents.TriggerMainWindowClose(byReason);
        }
    }
}
