/*
 * Confirms waiting-room actions from one window whose texts, panels and button meanings depend on
 * the type passed to Init, so Init must run before the user clicks. The three button handlers
 * branch on that type and send one host command through CommandController: close the waiting room
 * with or without admitting everyone, remove all waiting members, remove one member, or admit all.
 * The remove commands carry allowJoin, which is 0 when the checkbox is ticked and 1 otherwise.
 * Both admit paths also clear IsWait on the local MembersWidget wait list, and every handler
 * closes the dialog after acting.
 */
using lansaTor.Controllers;
using lansaTor.Members;
using System.Windows;
using System.Windows.Input;
using log4net;

namespace lansaTor.TipsModule
{
    public partial class CloseWaitingRoomDialog
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(CloseWaitingRoomDialog));

        /// <summary>
        /// Set only by Init. It is compared against the CloseWaitingRoomDialogType constants and
        /// against the literal 2, which means single-member removal.
        /// </summary>
        private int DialogType;
        private long _targetAccountId;
        private string _targetName;
        
        public CloseWaitingRoomDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Needed for single-member removal: the name appears in the prompt and the id is sent with
        /// REMOVE_WAITING_ROOM.
        /// </summary>
        public CloseWaitingRoomDialog(long targetAccountId, string targetName)
        {
            InitializeComponent();
            _targetAccountId = targetAccountId;
            _targetName = targetName;
        }

        /// <summary>
        /// 0,关闭等候室
        /// 1,全部成员移除等候室
        /// 2,单个成员移除等候室
        /// </summary>
        public void Init(int type)
        {
            DialogType = type;
            // In close mode the AllRemove and AllAccess handlers map to CloseWaitingRoom(0) and
            // CloseWaitingRoom(1) respectively.
            if (DialogType == CloseWaitingRoomDialogType.CLOSE_NOT_REMOVE)
            {
                Title.Text = "关闭等候室";
                AccessDialogPanel.Visibility = Visibility.Collapsed;
                AllowJoinAgainCbx.Visibility = Visibility.Collapsed;
                CloseWaitingRoomPanel.Visibility = Visibility.Visible;
                ContentTipsText.Text = "是否允许当前等候室全部成员进入会议？";
            }
            else if (DialogType == CloseWaitingRoomDialogType.REMOVE)
            {
                ContentTipsText.Text = "确定移除当前等候室全部成员";
                Title.Text = "全部移除";
                SureRemoveTextBlock.Text = "全部移除";
                AllAccessBorder.Visibility = Visibility.Collapsed;
                SureRemove.Visibility = Visibility.Visible;
                AccessDialogPanel.Visibility = Visibility.Visible;
                CloseWaitingRoomPanel.Visibility = Visibility.Collapsed;
                AllowJoinAgainCbx.Visibility = Visibility.Visible;
            }
            else if (DialogType == 2)
            {
                // _targetName comes from the two-argument constructor. With the parameterless
                // constructor it is null, and it interpolates as an empty name.
                ContentTipsText.Text = $"确定将“{_targetName}”移除等候室？";
                Title.Text = "移除";
                SureRemoveTextBlock.Text = "移除";
                AllAccessBorder.Visibility = Visibility.Collapsed;
                AccessDialogPanel.Visibility = Visibility.Visible;
                CloseWaitingRoomPanel.Visibility = Visibility.Collapsed;
                SureRemove.Visibility = Visibility.Visible;
                AllowJoinAgainCbx.Visibility = Visibility.Visible;
            }
            else if (DialogType == CloseWaitingRoomDialogType.REMOVE_AND_ENTER)
            {
                Title.Text = "全部准入";
                ContentTipsText.Text = "确定允许当前等候室全部成员进入会议？";
                AllowJoinAgainCbx.Visibility = Visibility.Collapsed;
                AllAccessBorder.Visibility = Visibility.Collapsed;
                AccessDialogPanel.Visibility = Visibility.Visible;
                AllAccessBorder.Visibility = Visibility.Visible;
                SureRemove.Visibility = Visibility.Collapsed;
            }
        }

        private void ClickCancel(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only close mode and remove-all mode send a command here. Any other type just closes the
        /// dialog.
        /// </summary>
        private void AllRemove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DialogType == CloseWaitingRoomDialogType.CLOSE_NOT_REMOVE)
            {
                CloseWaitingRoom(0);
            }
            else
            {
                if (DialogType == CloseWaitingRoomDialogType.REMOVE)
                {
                    int allowJoin;
                    // A ticked box maps to 0 and an unticked box to 1, so ticking it sends
                    // allowJoin = 0.
                    allowJoin = AllowJoinAgainCbx.IsChecked == true ? 0 : 1;
                    _log.Info("是否禁止成员再次入会" + allowJoin);
                    AllRemoveWaitingRoom(allowJoin);
                   
                }
            }
            Close();
        }

        private void AllAccess_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DialogType == CloseWaitingRoomDialogType.CLOSE_NOT_REMOVE)
            {
                CloseWaitingRoom(1);
            }
            else
            {
                if (DialogType == CloseWaitingRoomDialogType.REMOVE_AND_ENTER)
                {
                    AllWatiingRoomEnterMeeting();
                }
            }
            Close();
        }

        /// <summary>
        /// Remove-all mode and type 2 both end up here. Each reads the checkbox the same way, but
        /// type 2 sends the per-member command carrying _targetAccountId.
        /// </summary>
        private void SureRemove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DialogType == CloseWaitingRoomDialogType.REMOVE)
            {
                var allowJoin = AllowJoinAgainCbx.IsChecked == true ? 0 : 1;
                _log.Info("是否禁止成员再次入会" + allowJoin);
                AllRemoveWaitingRoom(allowJoin);
            }

            if (DialogType == 2)
            {
                var allowJoin = AllowJoinAgainCbx.IsChecked == true ? 0 : 1;
                _log.Info("是否禁止成员再次入会" + allowJoin);
                RemoveWaitingRoom(allowJoin);
            }
            Close();
        }

        /// <summary>
        /// With isAllAddmit 1 the local wait list is cleared by a delegate queued on the
        /// dispatcher. SendCommand runs without waiting for that delegate, so the command may go
        /// out before the list is updated.
        /// </summary>
        private void CloseWaitingRoom(int isAllAddmit)
        {
            if (isAllAddmit == 1)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    foreach (MembersModel memberInfo in MembersWidget.GetInstance().WaitInfos)
                    {
                        memberInfo.IsWait = 0;
                    }
                });
            }
            CommandController.SendCommand(new CommandArgs { command = "CLOSE_WAITING_ROOM", data = new { isAllAddmit } });
           
        }

        /// <summary>
        /// Unlike CloseWaitingRoom, this clears IsWait synchronously on the calling UI thread
        /// before the command is sent.
        /// </summary>
        private void AllWatiingRoomEnterMeeting()
        {
            foreach (MembersModel memberInfo in MembersWidget.GetInstance().WaitInfos)
            {
                memberInfo.IsWait = 0;
            }
            CommandController.SendCommand(new CommandArgs { command = "ALL_WAITING_ROOM_ENTER_MEETING" });
        }

        private void AllRemoveWaitingRoom(int allowJoin)
        {
            CommandController.SendCommand(new CommandArgs { command = "ALL_REMOVE_WAITING_ROOM", data = new { allowJoin } });
        }

        private void RemoveWaitingRoom(int allowJoin)
        {
           
            // _targetAccountId stays 0 if the dialog was built with the parameterless constructor.
            CommandController.SendCommand(new CommandArgs { command = "REMOVE_WAITING_ROOM", data = new { targetAccountId = _targetAccountId, allowJoin } });
        }
       
    }
}
