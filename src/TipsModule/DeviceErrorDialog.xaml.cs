/*
 * Shows a topmost dialog in one of two modes, chosen by SettingMode. In the first mode it shows
 * text supplied by the caller and runs a callback. In the second it explains a missing microphone
 * or camera permission and opens the matching Windows privacy settings page. Init resets the mode
 * to None and stores the callback, while CustomShowDialog sets a permission mode and fills in
 * fixed texts. In None mode the open button runs the callback and closes the window. In a
 * permission mode it launches the settings page and leaves the dialog up, and cancel only hides
 * the window so it can be shown again.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace lansaTor.TipsModule
{
    public partial class DeviceErrorDialog
    {
        /// <summary>
        /// Callback that Init stores and ClickOpen runs only when the dialog is in None mode.
        /// </summary>
        public delegate void ClickOpenFunction();

        [Flags]
        public enum PERMISSON_TYPE
        {
            /// <summary>
            /// None (-1) marks the caller-text mode rather than a permission case; the microphone
            /// and camera values use separate bits, so their combination 0x11 is its own value
            /// matched by CustomShowDialog and ClickOpen.
            /// </summary>
            None = -1,
            HasPermission = 0,
            NoMicrophonePermisson = 0x01,
            NoCameraPermissson = 0x10,
            NoMicrophoneAndPermission = NoMicrophonePermisson | NoCameraPermissson
        }
        
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DeviceErrorDialog));

        /// <summary>
        /// Wraps settingMode; ClickOpen reads the property first and the field next, and both give
        /// the same value.
        /// </summary>
        public PERMISSON_TYPE SettingMode { get => settingMode; set => settingMode = value; }

        private PERMISSON_TYPE settingMode;
        private ClickOpenFunction clickOpenFunction;

        public DeviceErrorDialog()
        {
            InitializeComponent();
            Topmost = true;
        }


        /// <summary>
        /// The mode and callback are set at once, but the text is set through
        /// Dispatcher.InvokeAsync, so it is applied later on the window's UI thread.
        /// </summary>
        public void Init(string title, string context, string sureText, ClickOpenFunction func)
        {
            SettingMode = PERMISSON_TYPE.None;
            clickOpenFunction = func;
            Dispatcher.InvokeAsync(() =>
            {
                Title.Text = title;
                Tips.Text = context;
                SureContext.Text = sureText;
            });
        }

        /// <summary>
        /// 无按钮样式的使用该初始化方式
        /// </summary>
        public void Init(string title, string context,bool sureVisible, ClickOpenFunction func)
        {
            SettingMode = PERMISSON_TYPE.None;
            clickOpenFunction = func;
            Dispatcher.InvokeAsync(() =>
            {
                Title.Text = title;
                Tips.Text = context;
                // Only the acknowledge button stays visible here, so ClickIKnow is the button path
                // that closes this dialog.
                BorderKnow.Visibility = Visibility.Visible;
                BorderCancel.Visibility = Visibility.Hidden;
                BorderOpen.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// The mode is stored before the text so a later open click knows which settings page to
        /// launch; None or HasPermission fall through the switch and leave the texts as they were;
        /// unlike Init this writes the controls directly, so it must run on the UI thread.
        /// </summary>
        public void CustomShowDialog(PERMISSON_TYPE type)
        {
            SettingMode = type;
            switch (type)
            {
                case PERMISSON_TYPE.NoCameraPermissson:
                    Title.Text = "讯飞会议需要访问摄像头权限";
                    Tips.Text = "请在系统“设置-隐私”中，为讯飞会议启用摄像头权限并重启应用";
                    SureContext.Text = "前往设置";
                    
                    break;
                case PERMISSON_TYPE.NoMicrophonePermisson:
                    Title.Text = "讯飞会议需要访问麦克风权限";
                    Tips.Text = "请在系统“设置-隐私”中，为讯飞会议启用麦克风权限并重启应用";
                    SureContext.Text = "前往设置";
                    
                    break;
                case PERMISSON_TYPE.NoMicrophoneAndPermission:
                    Title.Text = "讯飞会议需要访问麦克风和摄像头权限";
                    Tips.Text = "请在系统“设置-隐私”中，为讯飞会议启用麦克风和摄像头权限并重启应用";
                    SureContext.Text = "前往设置";
                    break;
            }
        }

        private void ClickOpen(object sender, MouseButtonEventArgs e)
        {
            // In caller-text mode the callback runs before Close, so it still sees the open
            // window.
            if (SettingMode == PERMISSON_TYPE.None)
            {
                clickOpenFunction?.Invoke();
                Close();
                return;
            }
            switch (settingMode)
            {
                case PERMISSON_TYPE.NoCameraPermissson:

                    try
                    {
                        // The settings page is opened through a shell command; a failure is only
                        // logged with the current mode, and the dialog stays open either way.
                        Common.Utils.WinHelper.StartCMDCommand(@"start ms-settings:privacy-webcam");
                    }
                    catch (Exception exception)
                    {
                        Log.Warn($"打开系统设置界面失败:{exception.Message}，{settingMode}");
                    }
                    break;
                case PERMISSON_TYPE.NoMicrophonePermisson:
                // The combined case shares the microphone branch, so only the microphone settings
                // page is opened for it.
                case PERMISSON_TYPE.NoMicrophoneAndPermission:

                    try
                    {
                        Common.Utils.WinHelper.StartCMDCommand(@"start ms-settings:privacy-microphone");
                    }
                    catch (Exception exception)
                    {
                        Log.Warn($"打开系统设置界面失败:{exception.Message}，{settingMode}");
                    }
                    break;
            }
        }

        private void ClickCancel(object sender, MouseButtonEventArgs e)
        {
            if (SettingMode == PERMISSON_TYPE.None)
            {
                Close();
            }
            else
            {
                // In a permission mode the window is hidden, not closed, so the same instance can
                // be shown again with CustomShowDialog.
                Hide();
            }
        }

        private void ClickIKnow(object sender, MouseButtonEventArgs e)
        {
            if (SettingMode == PERMISSON_TYPE.None)
            {
                Close();
            }
        }
    }
}
