/*
 * Confirmation window for pinning one attendee's video for everyone. The caller runs SetData to
 * store the account id and fill the prompt. Confirming sends that id in a focus command and then
 * closes, and cancelling only closes.
 */
using lansaTor.Controllers;
using System.Windows;
using System.Windows.Input;

namespace lansaTor.TipsModule
{
    /// <summary>
    /// 设置固定画面弹窗
    /// </summary>
    public partial class SetFocusVideoDialog : Window
    {
        /// <summary>
        /// 需要设置固定画面的参会accountId
        /// </summary>
        private string aid;

        public SetFocusVideoDialog()
        {
            InitializeComponent();
        }

        public void SetData(string name, string accountId, int role)
        {
            aid = accountId;
            // Names longer than 16 characters are cut to their first 16 plus an ellipsis, so a
            // 20-character name shows 16 characters and "...".
            Msg.Text = "设置后，会中全员将聚焦\"" + (name.Length > 16 ? name.Substring(0, 16) + "..." : name) + "\"的视频画面";
        }

        /// <summary>
        /// 关闭弹窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClickCancel(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 确认，设置参会人员为固定画面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClickSure(object sender, MouseButtonEventArgs e)
        {
            CommandController.SendCommand(new CommandArgs()
            {
                command = "ESTABLISH_FOCUS_VIDEO",
                data = new { aid }
            }, true);
            this.Close();
        }
    }
}
