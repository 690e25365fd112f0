/*
 * Reports a failed room entry through one shared window that offers only exit. GetInstance creates
 * the window lazily under a lock. SetTips sets the message, and ShowDialog stores the exit
 * callback and shows the window. A close click runs the callback, closes the window and clears the
 * instance.
 */
using log4net;
using System.Windows;
using System.Windows.Input;


namespace lansaTor.TipsModule
{
    public partial class EnterRoomFailDialog2
    {
        private static readonly object LockObject = new();
        public static EnterRoomFailDialog2 instance;
        private static readonly ILog Log = LogManager.GetLogger(typeof(EnterRoomFailDialog2));

        private ClickExitCallback _clickExitCallback;

        public delegate void ClickExitCallback();

        
        public static EnterRoomFailDialog2 GetInstance()
        {
            if (instance != null) return instance;
            lock (LockObject)
            {
                instance ??= new EnterRoomFailDialog2();
            }

            return instance;
        }

        public void SetTips(string tips)
        {
            TipsText.Text = tips;
        }

        private EnterRoomFailDialog2()
        {
            InitializeComponent();
        }


        private void ClickClose(object sender, MouseButtonEventArgs e)
        {
            Log.Info("点击了离开会议弹框");
           _clickExitCallback();
           Close();
           // A closed WPF window cannot be shown again, so clearing the instance makes the next
           // GetInstance build a fresh one.
           instance = null;
        }


        public void ShowDialog( ClickExitCallback clickExitCallback)
        {
            _clickExitCallback = clickExitCallback;
            Show();
        }
    }
}
