/*
 * Reports a failed room entry through one shared window with retry and exit actions. GetInstance
 * creates the window lazily. ShowDialog sets the texts and both callbacks and then shows the
 * window. Retry runs its callback and only hides the window, so the instance is kept. Exit runs
 * its callback, closes the window and clears the static instance, so the next GetInstance builds a
 * new window.
 */
using System.Windows;
using System.Windows.Input;
using lansaTor.Controllers;
using Sentry;

namespace lansaTor.TipsModule
{
    public partial class EnterRoomFailDialog
    {
        private static readonly object LockObject = new();
        public static EnterRoomFailDialog instance;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(EnterRoomFailDialog));
        private ClickRetryCallback _clickRetryCallback;
        private ClickExitCallback _clickExitCallback;
        public delegate void ClickRetryCallback();
        public delegate void ClickExitCallback();
        
        
        public static EnterRoomFailDialog GetInstance()
        {
            // Fast path without locking; the lock with ??= makes sure only one window is built
            // when two callers pass this check together.
            if (instance != null) return instance;
            lock (LockObject)
            {
                instance ??= new EnterRoomFailDialog();
            }

            return instance;
        }

        private EnterRoomFailDialog()
        {
            InitializeComponent();
        }


        private void ClickClose(object sender, MouseButtonEventArgs e)
        {
            Log.Info("点击了离开会议弹框");
            _clickExitCallback?.Invoke();
            // Close ends this window, so the cached instance is reset.
            Close();
            instance = null;
        }

        private void ClickRetry(object sender, MouseButtonEventArgs e)
        {
            Log.Info("点击了重试弹框");
            _clickRetryCallback?.Invoke();
            // Hiding keeps the window and its callbacks; the next ShowDialog replaces the
            // callbacks.
            Hide();
        }

        public void SetRightButton(string text)
        {
            // Changes the retry button label; call it before ShowDialog to affect the shown
            // dialog.
            RightButton.Text = text;
        }

        public void ShowDialog(string title, string tips, ClickRetryCallback clickRetryCallback, ClickExitCallback clickExitCallback)
        {
            TitleText.Text = title;
            TipsText.Text = tips;
            _clickRetryCallback = clickRetryCallback;
            _clickExitCallback = clickExitCallback;
            Show();
        }
    }
}
