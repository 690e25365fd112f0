/*
 * Drives the per-member action menu shown inside a WPF Popup. Update reads the meeting's attendee
 * list and the local user's role, then sets which entries are visible and what their labels say
 * for the chosen member. Each click handler closes the popup, then either acts on the local client
 * (audio, camera, chat tab, dialogs) or sends a command through CommandController that names the
 * member's account id. Only Update sets the shared fields _currentAid and _popup, so it must run
 * before any click handler. Several handlers choose their action by comparing the label text that
 * Update wrote, so those strings must match exactly.
 */
using lansaTor.Controllers;
using lansaTor.Models;
using lansaTor.PinTab;
using lansaTor.TipsModule;
using lansaTor.XrtcWrapper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace lansaTor.Members
{
    public partial class MemberControlPopup : UserControl
    {
        /// <summary>
        /// Account id of the member the menu currently targets. Every click handler reads it to
        /// decide who the action applies to.
        /// </summary>
        private string _currentAid;
        /// <summary>
        /// Popup that hosts this control. Handlers set its IsOpen to false, so Update must have
        /// stored it before any click.
        /// </summary>
        private Popup _popup;

        public MemberControlPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the menu for accountId, and the control is reused across calls. Visibility is
        /// decided in layers, each able to override the one before: focus-video by local role, then
        /// self versus others, then by local role, then the from override, and finally the fix
        /// entry.
        /// </summary>
        internal void Update(string accountId, Popup popup, int from = 0)
        {
            _popup = popup;
            _currentAid = accountId;

            var attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(accountId);
            var attendeeRole = attendee.role;

            var selfAttendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
            var selfRole = selfAttendee.role;

            // Only a host gets the focus-video entry, whatever the target's role is.
            if (RoleEnumHelper.IsHost(selfRole))
            {
                FocusVideoBorder.Visibility = Visibility.Visible;
            }
            else
            {
                FocusVideoBorder.Visibility = Visibility.Collapsed;
            }

            // Gives three label states. If the target already holds focus, the label offers
            // cancel. If no focus user is set (null or empty), it offers set. If another member
            // holds focus, it offers replace. ClickFocusVideo branches on the same three
            // conditions.
            if (GlobalMeetingInfo.Meeting.FocusUser == _currentAid)
            {
                SetFocusVideo.Text = "取消全员焦点视频";
            }
            else
            {
                SetFocusVideo.Text = string.IsNullOrEmpty(GlobalMeetingInfo.Meeting.FocusUser) ? "设为全员焦点视频" : "替换全员焦点视频";
            }

            // When the target is the local user, the mic and camera labels come from the local
            // XRTC mute flags, not from attendee data. EidtNameBorder is not set in this branch,
            // so it keeps whatever visibility an earlier call gave it.
            if (accountId == XRTCRoomInfos.LocalUserId)
            {
                // 自己
                this.MicState.Text = XRTCRoomInfos.LocalAudioMuted ? "开启麦克风" : "关闭麦克风";
                CameraState.Text = XRTCRoomInfos.LocalVideoMuted ? "开启摄像头" : "关闭摄像头";
                MicBorder.Visibility = Visibility.Visible;
                CameraBorder.Visibility = Visibility.Visible;
                ChatBorder.Visibility = Visibility.Collapsed;
                RemoveBorder.Visibility = Visibility.Collapsed;
                SetCoHostBorder.Visibility = Visibility.Collapsed;
                SetHostBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                var target = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(accountId);

                // Each label offers the opposite of the current state. A target whose sound is
                // forbidden shows the turn-on label, and so does a target whose camera is closed
                // (openCamera false).
                MicState.Text = target.soundForbid ? "开启麦克风" : "关闭麦克风";
                CameraState.Text = !target.openCamera ? "开启摄像头" : "关闭摄像头";
                SetCoHost.Text = RoleEnumHelper.IsLianXiHost(attendeeRole) ? "取消联席主持人" : "设为联席主持人";

                // 判断是不是主持人
                // 判断是不是联席主持人
                if (RoleEnumHelper.IsHost(selfRole))
                {
                    // A local host sees every entry for any other member.
                    CameraBorder.Visibility = Visibility.Visible;
                    MicBorder.Visibility = Visibility.Visible;
                    ChatBorder.Visibility = Visibility.Visible;
                    EidtNameBorder.Visibility = Visibility.Visible;
                    SetHostBorder.Visibility = Visibility.Visible;
                    SetCoHostBorder.Visibility = Visibility.Visible;
                    FixBorder.Visibility = Visibility.Visible;
                    RemoveBorder.Visibility = Visibility.Visible;
                }
                else if (RoleEnumHelper.IsLianXiHost(selfRole))
                {
                    // A co-host sees the same entries as a host except set-host. When the target
                    // is the host, the co-host also loses camera, mic, rename, set-co-host and
                    // remove.
                    CameraBorder.Visibility = RoleEnumHelper.IsHost(attendeeRole) ? Visibility.Collapsed : Visibility.Visible;
                    MicBorder.Visibility = RoleEnumHelper.IsHost(attendeeRole) ? Visibility.Collapsed : Visibility.Visible;
                    ChatBorder.Visibility = Visibility.Visible;
                    EidtNameBorder.Visibility = RoleEnumHelper.IsHost(attendeeRole) ? Visibility.Collapsed : Visibility.Visible;
                    SetHostBorder.Visibility = Visibility.Collapsed;
                    SetCoHostBorder.Visibility = RoleEnumHelper.IsHost(attendeeRole) ? Visibility.Collapsed : Visibility.Visible;
                    FixBorder.Visibility = Visibility.Visible;
                    RemoveBorder.Visibility = RoleEnumHelper.IsHost(attendeeRole) ? Visibility.Collapsed : Visibility.Visible;
                }
                else
                {
                    // Any other local role sees only chat and fix, before the chat-range check
                    // below.
                    CameraBorder.Visibility = Visibility.Collapsed;
                    MicBorder.Visibility = Visibility.Collapsed;
                    ChatBorder.Visibility = Visibility.Visible;
                    EidtNameBorder.Visibility = Visibility.Collapsed;
                    SetHostBorder.Visibility = Visibility.Collapsed;
                    SetCoHostBorder.Visibility = Visibility.Collapsed;
                    FixBorder.Visibility = Visibility.Visible;
                    RemoveBorder.Visibility = Visibility.Collapsed;

                    // 全员禁言 的 情况下 participant 不能私聊 
                    // pub + pri
                    if (GlobalMeetingInfo.Meeting.ChatRange == 4 ||
                        ((RoleEnumHelper.IsAttendee(attendeeRole) && (GlobalMeetingInfo.Meeting.ChatRange == 2 || GlobalMeetingInfo.Meeting.ChatRange == 3))))
                    {
                        // With ChatRange 4, chat is hidden for every target. With ChatRange 2 or
                        // 3, it is hidden only when the target's role is attendee. Any other value
                        // leaves chat visible.
                        ChatBorder.Visibility = Visibility.Collapsed;
                    }
                }
            }


            if (from == 1)
            {
                // 快捷视图 没有 麦克风
                MicBorder.Visibility = Visibility.Collapsed;
            }

            // This runs after every branch, so the fix entry always ends up hidden, whatever was
            // set above.
            FixBorder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The direction comes from the MicState text, where the turn-on label means unmute. For
        /// the local user, MeetingRoom.ControlAudio is called directly, and nothing happens if
        /// MeetingRoom is null. Any other member is sent an ASK_SOUND_SWITCH request.
        /// </summary>
        private void ClickMic(object sender, MouseButtonEventArgs e)
        {
            _popup.IsOpen = false;
            if (MicState.Text.Equals("开启麦克风"))
            {
                if (_currentAid == XRTCRoomInfos.LocalUserId)
                {
                    MainWindow.Instance().MeetingRoom?.ControlAudio(true, false);
                }
                else
                {
                    SendAskSoundSwitch(_currentAid, true);
                }
            }
            else
            {
                if (_currentAid == XRTCRoomInfos.LocalUserId)
                {
                    MainWindow.Instance().MeetingRoom?.ControlAudio(false, false);
                }
                else
                {
                    SendAskSoundSwitch(_currentAid, false);
                }
            }
        }

        /// <summary>
        /// The payload carries the target id and a status of "on" or "off" built from switchStatus.
        /// </summary>
        private void SendAskSoundSwitch(string aid, bool switchStatus)
        {
            var args = new CommandArgs
            {
                command = "ASK_SOUND_SWITCH",
                data = new { accountId = aid, status = switchStatus ? "on" : "off" },
            };
            CommandController.SendCommand(args, true);
        }

        /// <summary>
        /// Works like ClickMic but for the camera. A local switch is raised through InternalEvents,
        /// and remote targets are sent ASK_CAMERA_SWITCH.
        /// </summary>
        private void ClickCamera(object sender, MouseButtonEventArgs e)
        {
            _popup.IsOpen = false;
            if (CameraState.Text.Equals("开启摄像头"))
            {
                if (_currentAid == XRTCRoomInfos.LocalUserId)
                {
                    InternalEvents.TriggerSwitchLocalCamera(true);
                }
                else
                {
                    SendAskCameraSwitch(_currentAid, true);
                }
            }
            else
            {
                if (_currentAid == XRTCRoomInfos.LocalUserId)
                {
                    InternalEvents.TriggerSwitchLocalCamera(false);
                }
                else
                {
                    SendAskCameraSwitch(_currentAid, false);
                }
            }
        }

        private void SendAskCameraSwitch(string aid, bool switchStatus)
        {
            var args = new CommandArgs
            {
                command = "ASK_CAMERA_SWITCH",
                data = new { accountId = aid, status = switchStatus ? "on" : "off" },
            };
            CommandController.SendCommand(args, true);
        }

        private void ClickChat(object sender, MouseButtonEventArgs e)
        {
            _popup.IsOpen = false;
            // Switches the pinned tab panel to index 2, passing the member id so that panel can
            // open on this member.
            PinTabEvent.SetSelectTab(2, _currentAid);
        }

        /// <summary>
        /// If the member is no longer in the attendee list (the lookup gives null), only the popup
        /// closes. Otherwise a modal rename dialog opens, centred on the main window.
        /// </summary>
        private void ClickEditName(object sender, MouseButtonEventArgs e)
        {
            _popup.IsOpen = false;
            var attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(_currentAid);
            if (attendee != null)
            {
                var dialog = new EditNameDialog
                {
                    Owner = MainWindow.Instance(),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                dialog.SetData(attendee.name, attendee.accountId);
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Same flow as ClickEditName, but it opens SetHostDialog and also passes the member's
        /// current role.
        /// </summary>
        private void ClickMakeHost(object sender, MouseButtonEventArgs e)
        {
            _popup.IsOpen = false;
            var attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(_currentAid);
            if (attendee != null)
            {
                var dialog = new SetHostDialog
                {
                    Owner = MainWindow.Instance(),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                dialog.SetData(attendee.name, attendee.accountId, attendee.role);
                dialog.ShowDialog();
            }

        }

        /// <summary>
        /// Toggles co-host status while keeping the creator flag separate from that choice. A
        /// co-host who is also the creator is sent 9, and a co-host who is not is sent 8. A
        /// non-co-host creator is sent 5, and any other non-co-host is sent 4.
        /// </summary>
        private void ClickMakeCoHost(object sender, MouseButtonEventArgs e)
        {
            _popup.IsOpen = false;
            var attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(_currentAid);
            if (attendee == null)
            {
                return;
            }

            if (RoleEnumHelper.IsLianXiHost(attendee.role))
            {
                // 如果是联席主持人
                // 取消联席召集人
                SetRole(RoleEnumHelper.IsCreator(attendee.role) ? 9 : 8);
            }
            else
            {
                SetRole(RoleEnumHelper.IsCreator(attendee.role) ? 5 : 4);
                return;
            }
        }

        /// <summary>
        /// Sends SET_ROLE for _currentAid with the numeric role chosen by ClickMakeCoHost.
        /// </summary>
        private void SetRole(int role)
        {
            var args = new CommandArgs
            {
                command = "SET_ROLE",
                data = new { accountId = _currentAid, role = role }
            };
            CommandController.SendCommand(args, true);
        }

        /// <summary>
        /// Unlike the focus-video entry, this sends no command. It calls
        /// MeetingRoom.OnFocusVideoChanged on the local client for this member.
        /// </summary>
        private void ClickFixVideo(object sender, MouseButtonEventArgs e)
        {
            _popup.IsOpen = false;
            MainWindow.Instance().MeetingRoom.OnFocusVideoChanged(_currentAid, true);
        }

        /// <summary>
        /// With no focus user, setting goes through a topmost confirmation dialog, which returns
        /// early if the member is gone. Otherwise a command is sent straight away: UNDO_FOCUS_VIDEO
        /// when this member holds focus, or REPLACE_FOCUS_VIDEO when another member does.
        /// </summary>
        private void ClickFocusVideo(object sender, MouseButtonEventArgs e)
        {
            _popup.IsOpen = false;
            if (string.IsNullOrEmpty(GlobalMeetingInfo.Meeting.FocusUser))
            {
                // 设置焦点视频
                var attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(_currentAid);
                if (attendee == null)
                {
                    return;
                }

                var dialog = new SetFocusVideoDialog
                {
                    Owner = MainWindow.Instance(),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Topmost = true
                };
                dialog.SetData(attendee.name, attendee.accountId, attendee.role);
                dialog.ShowDialog();
            }
            else
            {
                if (GlobalMeetingInfo.Meeting.FocusUser == _currentAid)
                {
                    // 取消焦点视频
                    var args = new CommandArgs
                    {
                        command = "UNDO_FOCUS_VIDEO",
                        data = new { accountId = _currentAid }
                    };
                    CommandController.SendCommand(args, true);
                }
                else
                {
                    // 替换焦点视频
                    var args = new CommandArgs
                    {
                        command = "REPLACE_FOCUS_VIDEO",
                        data = new { accountId = _currentAid }
                    };
                    CommandController.SendCommand(args, true);
                }
            }
        }

        /// <summary>
        /// Opens a modal removal dialog for the member if the lookup finds them; if it returns
        /// null, nothing happens.
        /// </summary>
        private void ClickRemoveAttendee(object sender, MouseButtonEventArgs e)
        {
            var attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(_currentAid);
            if (attendee != null)
            {
                var dialog = new RemoveAteendeeDialog()
                {
                    Owner = MainWindow.Instance(),
                    Topmost = true,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                dialog.SetData(attendee.name, attendee.accountId);
                dialog.ShowDialog();
            }
        }
    }
}
