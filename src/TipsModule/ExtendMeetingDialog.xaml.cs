/*
 * Shows a single shared prompt where the user picks a meeting extension of 15, 30, 60 or 120
 * minutes, and reports the choice through CommandController as an EXTEND_MEETING_TIME command. The
 * chosen length is kept in a static field. When an extension is refused, ExtendFail uses it to
 * decide what to offer next: after a 30-minute request it opens a separate 15-minute tip, and
 * after 60 or 120 minutes it shows this dialog again with only shorter options visible. The close
 * paths hide the window, so GetInstance keeps returning the same window with its checkbox state.
 */
using lansaTor.Controllers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using lansaTor.Common.Utils;
namespace lansaTor.TipsModule
{
    /// <summary>
    /// ExtendMeetingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ExtendMeetingDialog : Window
    {
        /// <summary>
        /// Created lazily by GetInstance. Window_Closing hides the window instead of closing it.
        /// </summary>
        private static ExtendMeetingDialog _instance;

        private static readonly Object LockObject = new Object();

        /// <summary>
        /// Seconds last requested by EnableButton_Click (900, 1800, 3600 or 7200). It is 0 at
        /// start, after ReSet, and after ExtendFail handles a 1800 request. It is static, so
        /// ExtendFail can read it after the dialog has been hidden.
        /// </summary>
        private static int _selectTime = 0;

        /// <summary>
        /// Private, so instances come only from GetInstance.
        /// </summary>
        private ExtendMeetingDialog()
        {
            InitializeComponent();
            Loaded += NormalTips_Loaded;
        }

        /// <summary>
        /// Double-checked lock: the outer test skips locking once the window exists, and the inner
        /// test stops two callers that both saw null from each creating a window.
        /// </summary>
        public static ExtendMeetingDialog GetInstance()
        {
            if (_instance == null)
            {
                lock (LockObject)
                {
                    if (_instance == null) _instance = new ExtendMeetingDialog();
                }
            }
            return _instance;
        }

        private void NormalTips_Loaded(object sender, RoutedEventArgs e)
        {
            SetWindowLocation();
            ShowInTaskbar = false;
        }

        /// <summary>
        /// 设置窗口位置
        /// </summary>
        private void SetWindowLocation()
        {
            var mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            if (mainWindow != null)
            {
                // Centres the dialog over the main window. For example, main Left 100, main width
                // 1200 and dialog width 400 give x = 100 + 600 - 200 = 500. ActualWidth is only
                // measured after layout, which is why this runs from Loaded. With no MainWindow
                // open, the position is left alone but Topmost is still set.
                var x = mainWindow.Left + mainWindow.ActualWidth / 2 - ActualWidth / 2;
                var y = mainWindow.Top + mainWindow.ActualHeight / 2 - ActualHeight / 2;
                Left = x;
                Top = y;
            }
            Topmost = true;
        }

        /// <summary>
        /// Declines the extension by sending time 0, with false as the second argument where the
        /// enable path passes true. It then hides without touching the checkboxes or _selectTime.
        /// </summary>
        private void KeepClosedButton_Click(object sender, RoutedEventArgs e)
        {
            CommandController.SendCommand(new CommandArgs() { command = "EXTEND_MEETING_TIME", data = new { time = 0 } }, false);
            Hide();
        }

        private void EnableButton_Click(object sender, RoutedEventArgs e)
        {
            // Boxes are tested in the order 15, 30, 60, 120, so the first checked one wins.
            // IsChecked is a nullable bool, hence the null tests. Minutes become seconds, for
            // example 30 becomes 1800. With nothing checked, the method returns without sending or
            // hiding.
            if (minutes15_checkbox.IsChecked != null && minutes15_checkbox.IsChecked.Value) _selectTime = 900;
            else if (minutes30_checkbox.IsChecked != null && minutes30_checkbox.IsChecked.Value) _selectTime = 1800;
            else if (minutes60_checkbox.IsChecked != null && minutes60_checkbox.IsChecked.Value) _selectTime = 3600;
            else if (minutes120_checkbox.IsChecked != null && minutes120_checkbox.IsChecked.Value) _selectTime = 7200;
            else return;
            // The request carries type = 1 and the seconds. _selectTime is kept so that ExtendFail
            // can react to the size of a refused request.
            CommandController.SendCommand(new CommandArgs() { command = "EXTEND_MEETING_TIME", data = new { time = _selectTime, type = 1 } }, true);
            // -1 matches no index in SetCheck, so every box is cleared before hiding.
            SetCheck(-1);
            Hide();
        }

        /// <summary>
        /// Cancelling keeps the shared window usable: once a WPF window is closed it cannot be
        /// shown again.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        private void Btn_Close(object sender, MouseButtonEventArgs e)
        {
            Hide();
        }

        private void Check15(object sender, RoutedEventArgs e)
        {
            SetCheck(0);
        }

        /// <summary>
        /// Makes the four checkboxes act like a radio group. Only the box whose index equals type
        /// is checked (0 = 15, 1 = 30, 2 = 60, 3 = 120 minutes). The null tests guard against the
        /// elements not yet existing.
        /// </summary>
        private void SetCheck(int type)
        {
            if (minutes15_checkbox != null) minutes15_checkbox.IsChecked = type == 0;  
            if (minutes30_checkbox != null) minutes30_checkbox.IsChecked = type == 1;
            if (minutes60_checkbox != null) minutes60_checkbox.IsChecked = type == 2;
            if (minutes120_checkbox != null) minutes120_checkbox.IsChecked = type == 3;
        }


        private void Check30(object sender, RoutedEventArgs e)
        {
            SetCheck(1);
        }

        private void Check60(object sender, RoutedEventArgs e)
        {
            SetCheck(2);
        }

        private void Check120(object sender, RoutedEventArgs e)
        {
            SetCheck(3);
        }

        /// <summary>
        /// Handles a refused extension. A refused 30-minute request hands over to the 15-minute tip
        /// and clears _selectTime. A refused 60- or 120-minute request reshows this dialog with
        /// only shorter options visible. A 900 or 0 value changes no window. The top-tip text
        /// depends on whether _selectTime is 0 at that point. So the 30-minute branch, having just
        /// cleared it, shows the same text as a call with nothing selected.
        /// </summary>
        internal void ExtendFail()
        {
            if (_selectTime == 1800)
            {
                ExtendMeeting15MinutesTips.GetInstance().Show();
                _selectTime = 0;
            }
            else if (_selectTime == 3600)
            {
                minutes15_checkbox.Visibility = Visibility.Visible;
                minutes30_checkbox.Visibility = Visibility.Visible;
                minutes60_checkbox.Visibility = Visibility.Collapsed;
                minutes120_checkbox.Visibility = Visibility.Collapsed;
                Show();
            }
            else if (_selectTime == 7200)
            {
                minutes15_checkbox.Visibility = Visibility.Visible;
                minutes30_checkbox.Visibility = Visibility.Visible;
                minutes60_checkbox.Visibility = Visibility.Visible;
                minutes120_checkbox.Visibility = Visibility.Collapsed;
                Show();
            }
            InternalEvents.TriggerMainWindowTopTipChanged(_selectTime == 0 ? "延长失败，会议资源被全部占用" : "延长失败，当前所选时长内可用会议资源不足", 3, 0);
        }

        /// <summary>
        /// Forgets the last request and preselects 15 minutes. Option visibility set by ExtendFail
        /// is not restored here.
        /// </summary>
        internal void ReSet()
        {
            _selectTime = 0;
            SetCheck(0);
        }
    }
}
