/*
 * Shows one shared dialog when the real-time connection fails and lets the user reconnect or
 * leave. SetContent and SetTipsVisible fill it in before it is shown. Reconnecting raises the
 * WebSocket reconnect event on a background task and hides the dialog. Leaving closes it and asks
 * the main window to close with CancelReconnectRtcEndMeeting.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.Utils;
using log4net;

namespace lansaTor.TipsModule {
	public partial class RtcConnectFailDialog : Window {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RtcConnectFailDialog));
        private static readonly object LockObject = new object();
        public static  RtcConnectFailDialog instance;
        private RtcConnectFailDialog() {
            InitializeComponent();
        }

        public static RtcConnectFailDialog GetInstance()
        {
            if (instance == null)
            {
                lock (LockObject)
                {
                    if (instance == null)
                    {
                        instance = new RtcConnectFailDialog();
                    }
                }
            }
            return instance;
        }

        public void SetContent(string title, string tips)
        {
            TitleText.Text = title;
            TipsText.Text = tips;
        }

        public void SetTipsVisible(bool visible)
        {
            // Collapsed, unlike Hidden, also frees the layout space of the tips text.
            TipsText.Visibility = visible?Visibility.Visible: Visibility.Collapsed;
        }

        private void ClickSure(object sender, MouseButtonEventArgs e) {
            Log.Debug($"点击了重连");
            // The reconnect runs off the UI thread. Its exceptions are caught and logged at Info
            // level, and LogExceptions covers the task itself.
            Task.Run(() =>
            {
                try
                {
                    InternalEvents.TriggerWebSocketSharpClientReconnect();
                }
                catch(Exception ex)
                {
                    Log.Info($"xrtc重连出错：{ex}");
                }
            }).LogExceptions();
            // Hide keeps the shared instance showable again for the next failure.
            Hide();
        }

        private void ClickCancel(object sender, MouseButtonEventArgs e)
        {
            Log.Debug($"点击了离开会议");
            Close();
            InternalEvents.TriggerMainWindowClose(ErrorCode.CancelReconnectRtcEndMeeting,false);
        }
	}
}
