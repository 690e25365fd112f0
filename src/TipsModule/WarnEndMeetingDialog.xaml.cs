/*
 * Shows one shared warning window that counts down once per second, rewriting its message with the
 * remaining seconds, and at zero sends an OVER command and closes the main window. Callers get the
 * window through GetInstance, set Msg and Countdown, then call StartCountdown. The timer callback
 * changes Countdown on a timer thread and hands only the text update to the UI dispatcher.
 */
using System.Windows;
using System.Windows.Threading;
using lansaTor.Common.UI;
using lansaTor.Controllers;
using lansaTor.Utils;
using log4net;

namespace lansaTor.TipsModule
{
    /// <summary>
    /// WarnEndMeetingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class WarnEndMeetingDialog : BaseWindowDialog
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WarnEndMeetingDialog));
        private static WarnEndMeetingDialog _instance;
        private static readonly object LockObject = new object();
        
        public int Countdown { private get; set; }
        
        public string Msg { private get; set; }
        
        private WarnEndMeetingDialog()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Double-checked lock: the unlocked check skips locking once the instance exists, and the
        /// inner check stops two racing callers from each building one.
        /// </summary>
        public static WarnEndMeetingDialog GetInstance()
        {
            if (_instance != null) return _instance;
            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new WarnEndMeetingDialog();
                }
            }
            return _instance;
        }
        
        public void StartCountdown()
        {
            var timer = new System.Timers.Timer(1000);
            timer.Elapsed += (sender, e) =>
            {
                // 计时逻辑
                Countdown--;
                
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Msg is a format string whose {0} is filled with the count, so a Countdown of
                    // 3 shows 2 on the first tick.
                    MsgTextBlock.Text = string.Format(Msg,Countdown);
                });
                
                // The meeting ends only when a decrement lands exactly on zero, so Countdown is
                // set above zero before starting.
                if (Countdown == 0) {
                    // 关闭计时器
                    timer.Stop();
                    
                    // 结束会议
                    var reason = ErrorCode.TriggerSensitiveWordsEndMeeting;
                    CommandController.SendCommand(new CommandArgs
                    {
                        command = "OVER",
                        data = new { reason = "1", error_info = reason.Description }
                    },false);
                    
                    // 主界面关闭
                    InternalEvents.TriggerMainWindowClose(reason,false);
                }
                
            };
            timer.Start();
        }
    }
}
