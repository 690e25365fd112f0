/*
 * Single, lazily created prompt that offers to turn on live transcription. The permission handler
 * shows it on the UI thread only when all of these hold: no such prompt is showing, the meeting
 * fee type is 2, the local account started the meeting, transcription is not 1, never-remind is
 * off, and permission was granted. Loaded centers it and sets the shared showing flag. Both
 * buttons save the checkbox as the never-remind setting before hiding, and a close is turned into
 * a hide so the instance survives.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace lansaTor.TipsModule
{
    /// <summary>
    /// 实时字幕服务指引
    /// </summary>
    public partial class SwitchTransDialog : Window
    {
        private static readonly object lockObject = new object();
        private static SwitchTransDialog instance;
        private SwitchTransDialog()
        {
            InitializeComponent();
            Loaded += NormalTips_Loaded;
        }

        private void InternalEvents_OnAiServicePermissionChanged(bool aiServicePermission)
        {
            // A missing setting counts as false. A stored value other than "True" or "False" (in
            // any case) makes bool.Parse throw.
            var NeverRemind = bool.Parse(ConfigFileUtil.GetValueByKey("IsSwitchTransNeverRemind") ?? "false");
            if (!GlobalMeetingInfo.IsShowingSwitchTransDialog &&
                GlobalMeetingInfo.Meeting.AccountFeeType == 2 &&
                GlobalMeetingInfo.Meeting.Initiator == GlobalMeetingInfo.LocalAccountId &&
                GlobalMeetingInfo.RpcParam.transcribe != 1 &&
                !NeverRemind &&
                aiServicePermission)
            {
                // Creating and showing the window are queued to the UI thread, since WPF windows
                // may only be used from the thread that owns them.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    SwitchTransDialog switchTransDialog = GetInstance();
                    switchTransDialog.Owner = MainWindow.Instance();
                    switchTransDialog.Show();
                });
            }
        }
        public static SwitchTransDialog GetInstance()
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new SwitchTransDialog();
                    }
                }
            }
            return instance;
        }
        private void NormalTips_Loaded(object sender, RoutedEventArgs e)
        {
            SetWindowLocation();
            ShowInTaskbar = false;
            // While this shared flag stays true, the permission handler's first check fails, so it
            // queues no further show.
            GlobalMeetingInfo.IsShowingSwitchTransDialog = true;
        }

        /// <summary>
        /// 设置窗口位置，窗口始终围绕主窗口居中
        /// </summary>
        private void SetWindowLocation()
        {
            var mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            if (mainWindow != null)
            {
                var centerX = mainWindow.Left + (mainWindow.ActualWidth / 2) - (ActualWidth / 2);
                var centerY = mainWindow.Top + (mainWindow.ActualHeight / 2) - (ActualHeight / 2);
                Left = centerX;
                Top = centerY;
            }
        }
        private void KeepClosedButton_Click(object sender, RoutedEventArgs e)
        {
            checkAndNotifyRemindFlag();
            Hide();
        }

        private void EnableButton_Click(object sender, RoutedEventArgs e)
        {
            checkAndNotifyRemindFlag();
            Hide();
            CommandController.SendCommand(new CommandArgs()
            {
                command = "SWITCH_TRANSCRIBE",
                data = new
                {
                    action = "on"
                }
            });
        }

        private void checkAndNotifyRemindFlag()
        {
            var isNeverRemindChecked = NeverRemind_checkbox.IsChecked ?? false;
            var neverRemind = bool.Parse(ConfigFileUtil.GetValueByKey("IsSwitchTransNeverRemind") ?? "false");
            // The config file is written only when the checkbox differs from the stored value, so
            // confirming with an unchanged box causes no write.
            if (isNeverRemindChecked != neverRemind)
            {
                ConfigFileUtil.WriteConfigFile(new Dictionary<string, string> { { "IsSwitchTransNeverRemind", isNeverRemindChecked.ToString() } });
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps alive the instance that GetInstance
            // hands out. A closed WPF window cannot be shown again.
            e.Cancel = true;
            Hide();
        }
        private void Btn_Close(object sender, MouseButtonEventArgs e)
        {
            Hide();
        }
    }
}
