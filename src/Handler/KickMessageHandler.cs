/*
 * Handles a kick message. It acts only when the kicked account is this client's own account: it
 * shows a top tip, waits 3000 ms, then closes the main window with KickedFromMeeting.
 */
using lansaTor.Controllers;
using lansaTor.Utils;
using System;
using System.Threading.Tasks;

namespace lansaTor.Handler
{
    public class KickMessageHandler : IMessageHandler
    {
        private static KickMessageHandler _instance;

        private static readonly object LockObject = new object();

        private KickMessageHandler()
        {
        }

        public static KickMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }

            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new KickMessageHandler();
                }
            }

            return _instance;
        }

        public async void ProcessMessage(EventArgs eventArgs)
        {
            var args = (MessageEventArgs)eventArgs;
            string accountId = args.data["accountId"];
            // Kicks aimed at other accounts reach this handler too; they are ignored.
            if (GlobalMeetingInfo.LocalAccountId == accountId)
            {
                InternalEvents.TriggerMainWindowTopTipChanged("您已被主持人移出会议", 3);
                await Task.Delay(3000);
                InternalEvents.TriggerMainWindowClose(ErrorCode.KickedFromMeeting);
            }
        }
    }
}
