/*
 * Confirmation window for handing the host role to another attendee. SetData stores the target's
 * account id and role and fills the prompt. Confirming sends one role-change command for that
 * account and then closes. The window is kept above others from construction on.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.Models;
using System.Windows;
using System.Windows.Input;

namespace lansaTor.TipsModule
{
    /// <summary>
    /// 设置主持人弹窗
    /// </summary>
    public partial class SetHostDialog : Window
    {
        /// <summary>
        /// 需要设置角色的参会accountId
        /// </summary>
        private string aid;

        /// <summary>
        /// # NormalAttendee(default) = 2， GuestAttendee = 3, CreatorAttendee = 4;
        /// </summary>
        private int role;

        public SetHostDialog()
        {
            InitializeComponent();
            Topmost = true;
        }

        public void SetData(string name, string accountId, int role)
        {
            aid = accountId;
            this.role = role;
            // This uses the same 16-character cut as the focus dialog, so a longer name shows its
            // first 16 characters plus "...".
            Msg.Text = "确认将主持人权限移交给\"" + (name.Length > 16 ? name.Substring(0, 16) + "..." : name) + "\"？";
        }

        /// <summary>
        /// 确认，设置角色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClickSure(object sender, MouseButtonEventArgs e)
        {
            // The role sent depends on the stored role: 3 when the helper reports it as creator,
            // otherwise 2. SetData must run first, or aid and role stay at their defaults of null
            // and 0.
            CommandController.SendCommand(new CommandArgs()
            {
                command = "SET_ROLE",
                data = new
                {
                    accountId = aid,
                    role = RoleEnumHelper.IsCreator(role) ? 3 : 2
                }
            }, true);

            Close();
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
    }
}
