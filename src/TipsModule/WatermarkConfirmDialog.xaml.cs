/*
 * Confirmation window for turning on the screen watermark: Init fills in the members who would be
 * removed, the open click sends the start command and closes, and cancel only closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using lansaTor.Common.UI;
using lansaTor.Controllers;
using log4net;

namespace lansaTor.TipsModule
{
    /// <summary>
    /// WatermarkConfirmDialog.xaml 的交互逻辑
    /// </summary>
    public partial class WatermarkConfirmDialog : Window
    {
        public WatermarkConfirmDialog()
        {
            InitializeComponent();
        }

        public void Init(string text)
        {
            // BeginInvoke queues the text change on the window's dispatcher, so Init returns
            // without waiting for it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Tips.Text = $"为保障会议信息安全，开启后，以下低版本无法显示水印的成员将被移出会议【{text}】";

            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void ClickOpen(object sender, MouseButtonEventArgs e)
        {
            var arg = new CommandArgs
            {
                command = "SWITCH_SCREEN_WATERMARK_STATUS",
                data = new { status = "start" }
            };
            CommandController.SendCommand(arg, false);
            Close();
        }

        private void ClickCancel(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
