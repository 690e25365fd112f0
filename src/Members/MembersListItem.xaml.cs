/*
 * Draws one row of the meeting member list from a MembersModel bound through DataContext, and
 * keeps its microphone icons, volume meter and hover buttons matched to the meeting's state. When
 * the row loads, it reads its starting mic state from the model. It then subscribes to audio-state
 * changes, plus either the local or the remote volume callback depending on whether the row
 * belongs to the local user; unloading removes those handlers and disposes the meter. Mouse enter
 * works out which hover controls to show from the local user's role and the row member's role, and
 * mouse leave puts them back unless the attendee menu is open. The mic button either toggles local
 * audio or sends an ASK_SOUND_SWITCH command for another member, then redraws the hover icons.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using lansaTor.Models;
using lansaTor.Utils;
using lansaTor.Controllers;
using lansaTor.Common.Utils;

using lansaTor.XrtcWrapper;

namespace lansaTor.Members
{
    public partial class MembersListItem : UserControl
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(MembersListItem));

        /// <summary>
        /// Background shown while the pointer is over the row; NormalBrush puts back the plain one
        /// on leave. Both brushes are static, so every row shares the same instances.
        /// </summary>
        private static readonly System.Windows.Media.Color Select = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#ECEFF2");
        private static readonly SolidColorBrush SelectBrush = new SolidColorBrush(Select);

        private static readonly System.Windows.Media.Color Normal = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFF");


        private static readonly SolidColorBrush NormalBrush = new SolidColorBrush(Normal);

        public MembersListItem()
        {
            InitializeComponent();
            // Subscriptions are made in Loaded and removed in Unloaded rather than in the
            // constructor, so only rows currently in the visual tree react to the static XRTC and
            // internal events.
            Loaded += ItemLoaded;
            Unloaded += ItemUnLoaded;
        }

        // 卸载Item
        private void ItemUnLoaded(object sender, RoutedEventArgs e)
        {
            // Detaches exactly the handlers ItemLoaded attached; a static event keeps a reference
            // to each subscriber, so without this an unloaded row would stay alive and keep
            // updating.
            XRTCCallbackEvents.OnLocalUserVoiceVolume -= LocalUserVoiceVolumeEvent;
            XRTCCallbackEvents.OnRemoteUserVoiceVolume -= RemoteUserVoiceVolumeEvent;
            InternalEvents.UserAudioStateChanged -= OnUserAudioStateChanged;

            // The meter is released together with the subscriptions that feed it.
            MicVolume.Dispose();
        }

        // 加载Item
        private void ItemLoaded(object sender, RoutedEventArgs e)
        {
            // If DataContext is not a MembersModel yet, the icons keep the state declared in XAML,
            // but the event subscriptions below are still made.
            var data = DataContext as MembersModel;
            if (data != null)
            {
                // 更新声音成员的音量
                SvgAudioOff.Visibility = data.IsMic == 0 ? Visibility.Visible : Visibility.Collapsed;
                // IsMic of 0 shows the muted icon and hides the live meter; any other value shows
                // the meter and the tooltip offers to turn the mic off.
                GridAudioOn.Visibility = data.IsMic == 0 ? Visibility.Collapsed : Visibility.Visible;
                // Seeds the meter with the model's stored level until volume callbacks start
                // arriving.
                MicVolume.Volume = data.MicLev;

                // 关闭与开启声音按钮
                SwitchMicBtn.ToolTip = data.IsMic == 0 ? "开启麦克风" : "关闭麦克风";
            }

            //变更语音的状态
            InternalEvents.UserAudioStateChanged += OnUserAudioStateChanged;

            //本地音量回调
            if (GetAccountId() == GlobalMeetingInfo.LocalAccountId)
            {
                // The local user's level comes from a callback that carries no user id, so only
                // the row for the local account subscribes to it; all other rows take the remote
                // callback and filter it by uid.
                XRTCCallbackEvents.OnLocalUserVoiceVolume += LocalUserVoiceVolumeEvent;
            }
            else
            {
                XRTCCallbackEvents.OnRemoteUserVoiceVolume += RemoteUserVoiceVolumeEvent;
            }
        }

        /// <summary>
        /// Every row receives every attendee's audio change and ignores those whose accountId
        /// differs from its own. Dispatcher.InvokeAsync queues the work on the row's UI thread,
        /// where the controls and DataContext can be read.
        /// </summary>
        private void OnUserAudioStateChanged(Attendee attendee)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (attendee.accountId != GetAccountId()) return;
                // When soundForbid is true, the muted icon is shown, the meter is hidden and
                // MicVolume.Enable receives false; when it is false, the reverse happens.
                SvgAudioOff.Visibility = attendee.soundForbid ? Visibility.Visible : Visibility.Collapsed;
                GridAudioOn.Visibility = attendee.soundForbid ? Visibility.Collapsed : Visibility.Visible;

                MicVolume.Enable(!attendee.soundForbid);

                // 关闭与开启声音按钮
                SwitchMicBtn.ToolTip = attendee.soundForbid ? "开启麦克风" : "关闭麦克风";

            });
        }

        // 鼠标进入Item
        private void ListViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            Item.Background = SelectBrush;

            // Starts from a default of mic button hidden and more button shown; the role checks
            // below override this for each case.
            SwitchMicBtn.Visibility = Visibility.Collapsed;

            MoreBtn.Visibility = Visibility.Visible;

            string localAccountId = GlobalMeetingInfo.LocalAccountId;
            var localAttendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(localAccountId);

            var model= GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GetAccountId());
            // If the local attendee is not found in the meeting, only the background and the
            // default buttons set above apply.
            if (localAttendee != null)
            {
                // Rows whose account id contains "h323" get neither button, and the early return
                // also skips the MouseHoverWidget and ClientTypeWidget updates below.
                if (model!=null&&model.accountId.Contains("h323"))
                {
                    SwitchMicBtn.Visibility = Visibility.Collapsed;
                    MoreBtn.Visibility = Visibility.Collapsed;

                    return;
                }


                //当前Item为本地端
                if (localAccountId == GetAccountId())
                {
                    SwitchMicBtn.Visibility = Visibility.Visible;
                    // For the local row, the hover icon mirrors XRTCRoomInfos.LocalAudioMuted
                    // instead of the model's IsMic.
                    HoverAudioOff.Visibility = XRTCRoomInfos.LocalAudioMuted ? Visibility.Visible : Visibility.Collapsed;
                    HoverAudioOn.Visibility = XRTCRoomInfos.LocalAudioMuted ? Visibility.Collapsed : Visibility.Visible;
                }
                else
                {
                    //如果本端为主持人
                    if (localAttendee.role.IsHost())
                    {
                        SwitchMicBtn.Visibility = Visibility.Visible;
                        // A host sees the remote member's XRTC audioAvailable flag; if XRTC has no
                        // info for that account, both hover icons keep their previous visibility.
                        var attendeeInfo = XRTCRoomInfos.GetXUserInfo(GetAccountId());
                        if (!attendeeInfo.isEmpty())
                        {
                            HoverAudioOff.Visibility = attendeeInfo.audioAvailable ? Visibility.Collapsed : Visibility.Visible;
                            HoverAudioOn.Visibility = attendeeInfo.audioAvailable ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                  
                    else//连席主持人
                    if (localAttendee.role.IsLianXiHost())
                    {
                        //没有主持人
                        if (!GetRole().IsHost())
                        {
                            // A local LianXiHost may switch a member's mic only when that member
                            // is not a host; on a host's row the mic button stays hidden.
                            SwitchMicBtn.Visibility = Visibility.Visible;
                            var attendeeInfo = XRTCRoomInfos.GetXUserInfo(GetAccountId());
                            if (!attendeeInfo.isEmpty())
                            {
                                HoverAudioOff.Visibility = attendeeInfo.audioAvailable ? Visibility.Collapsed : Visibility.Visible;
                                HoverAudioOn.Visibility = attendeeInfo.audioAvailable ? Visibility.Visible : Visibility.Collapsed;
                            }

                        }

                    }
                    else
                    if (GlobalMeetingInfo.Meeting.ChatRange == 4 || (GetRole().IsAttendee() && (GlobalMeetingInfo.Meeting.ChatRange == 2 || GlobalMeetingInfo.Meeting.ChatRange == 3)))
                    {
                        // For any other local role, the more button is hidden when ChatRange is 4,
                        // or when ChatRange is 2 or 3 and this row's member is an attendee.
                        MoreBtn.Visibility = Visibility.Collapsed;
                    }
                }
                // Decides whether the hover strip appears at all. An attendee sees it on their own
                // row, and on other rows only if the more button survived the ChatRange check. For
                // example, an attendee hovering over another attendee with ChatRange 2 sees no
                // strip.
                if (localAttendee.role.IsAttendee())
                {


                    // 当前端为普通用户，则需要看更多按钮显示与否
                    if (localAccountId == GetAccountId())
                    {
                        MouseHoverWidget.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        MouseHoverWidget.Visibility = MoreBtn.Visibility == Visibility.Collapsed ? Visibility.Collapsed : Visibility.Visible;
                    }
                }
                else if (localAttendee.role.IsHost() || localAttendee.role.IsLianXiHost())
                {
                    //如果本端为主持人，则显示按钮
                    MouseHoverWidget.Visibility = Visibility.Visible;
                }

                // The client-type badge is the inverse of the hover strip; Hidden rather than
                // Collapsed keeps its layout space reserved.
                ClientTypeWidget.Visibility = MouseHoverWidget.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            }
        }

        //收到音量回调时，调用
        private void LocalUserVoiceVolumeEvent(int volume)
        {
            // Local levels are dropped while LocalStateManagement reports the mic closed, so the
            // meter holds its last value instead of tracking input.
            if (!LocalStateManagement.GetInstance().IsMicOpen)
            {
                Log.Info("收到音量回调时，麦克风已关闭");
                return;
            }
            MicVolume.Volume = volume;
        }

        private void RemoteUserVoiceVolumeEvent(string uid, int volume)
        {
            // uid is the XRTC user id, which is the account id the room was entered with; the
            // callback arrives off the UI thread, so the row's account id is read on it.
            Dispatcher.InvokeAsync(() =>
            {
                if (uid == GetAccountId()) MicVolume.Volume = volume;
            });
        }

        // 鼠标移出Item
        private void ListViewItem_MouseLeave(object sender, MouseEventArgs e)
        {
            // The hover strip stays up while AttendeeControlPop is visible, so moving into the
            // open member menu does not hide the row's controls behind it.
            Item.Background = NormalBrush;
            if (!AttendeeControlPop.IsVisible)
            {
                MouseHoverWidget.Visibility = Visibility.Collapsed;
                ClientTypeWidget.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 点击more按钮,弹出菜单
        /// </summary>
        private void MoreBtnClick(object sender, RoutedEventArgs e)
        {
            // Marked handled before anything else, so the click does not bubble up to the list
            // item even if populating the menu throws.
            e.Handled = true;
            try
            {
                // GetAccountId returns an empty string when no MembersModel is bound; such rows
                // open no menu. Any exception while filling or opening the menu is logged and the
                // click is swallowed.
                if (!string.IsNullOrEmpty(GetAccountId()))
                {
                    // MemberPop.Update fills AttendeeControlPop for this row's account before
                    // IsOpen is set.
                    MemberPop.Update(GetAccountId(), AttendeeControlPop, 1);
                    AttendeeControlPop.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("MoreBtnClick error,msg:" + ex.Message, ex);
            }
        }

        //加载完more按钮的菜单
        private void BtnMenuInitialized(object sender, EventArgs e)
        {
            // Clearing the ContextMenu once the button initializes stops a right-click menu from
            // appearing; the member menu comes only from AttendeeControlPop.
            MoreBtn.ContextMenu = null;
        }

        /// <summary>
        /// Returns the bound model's AccountId, or an empty string when DataContext is not a
        /// MembersModel. Every comparison in this control goes through it, so it always reads the
        /// current binding.
        /// </summary>
        private string GetAccountId()
        {
            string accountId = "";
            var data = DataContext as MembersModel;
            if (data != null)
            {
                accountId = data.AccountId;
            }
            return accountId;
        }

        /// <summary>
        /// Returns the bound model's Role, or 0 when no MembersModel is bound; callers apply role
        /// helpers such as IsHost and IsAttendee to this int.
        /// </summary>
        private int GetRole()
        {
            int role = 0;
            try
            {
                var data = DataContext as MembersModel;
                if (data != null)
                {
                    role = data.Role;
                }
            }
            catch (Exception e)
            {
                Log.Error("解析成员列表角色失败" + e.Message);
            }
            return role;

        }

        /// <summary>
        /// 控制菜单失去焦点时
        /// </summary>
        private void ControlPopLostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus hides both the popup and the more button;
            // AttendeeControlPop_IsVisibleChanged then keeps MoreBtn matched to the popup.
            AttendeeControlPop.Visibility = Visibility.Hidden;
            MoreBtn.Visibility = Visibility.Hidden;
        }

        private void AttendeeControlPop_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // While the popup is visible, the more button is forced visible; otherwise it copies
            // the popup's Visibility, for example Hidden after ControlPopLostFocus.
            if (AttendeeControlPop.Visibility == Visibility.Visible)
            {
                MoreBtn.Visibility = Visibility.Visible;
            }
            else
            {
                MoreBtn.Visibility = AttendeeControlPop.Visibility;
            }
        }

        private void SwitchMicBtnClick(object sender, MouseButtonEventArgs e)
        {
            if (GetAccountId() == XRTCRoomInfos.LocalUserId)
            {

                // For the local row, ControlAudio receives the inverse of LocalAudioMuted as its
                // first argument; the call is skipped when MeetingRoom is null.
                if (XRTCRoomInfos.LocalAudioMuted)
                {
                    MainWindow.Instance()
                        .MeetingRoom?.ControlAudio(true, false);
                }
                else
                {
                    MainWindow.Instance()
                        .MeetingRoom?.ControlAudio(false, false);
                }
            }
            else
            {
                var attendee = XRTCRoomInfos.GetXUserInfo(GetAccountId());
                // For another member, the requested status is the opposite of the XRTC
                // audioAvailable flag: a member with audio gets "off", and one without gets "on".
                var state = attendee.audioAvailable ? "off" : "on";
                string accountId = GetAccountId();
                CommandController.SendCommand(
                    new CommandArgs
                    {
                        command = "ASK_SOUND_SWITCH",
                        data = new
                        {
                            accountId,
                            status = state
                        }
                    }, true);
            }

            // The hover icons are redrawn from XRTC state right after the request, then the strip
            // is hidden and the click is marked handled so it does not reach the list item.
            UpdateMicAndCameraBtnContext();
            MouseHoverWidget.Visibility = Visibility.Collapsed;
            e.Handled = true;
        }

        /// <summary>
        /// 更新麦克风摄像头按钮
        /// </summary>
        private void UpdateMicAndCameraBtnContext()
        {
            // A reduced form of the role rules in ListViewItem_MouseEnter, without the host-row
            // exception: the local row shows LocalAudioMuted, and a host or LianXiHost sees a
            // remote member's audioAvailable.
            string localAccountId = XRTCRoomInfos.LocalUserId;

            // The local role is looked up in GlobalMeetingInfo using XRTC's local user id as the
            // account id.
            int localRole = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(localAccountId).role;

            //当前Item为本地端
            if (localAccountId == GetAccountId())
            {
                SwitchMicBtn.Visibility = Visibility.Visible;
                HoverAudioOff.Visibility = XRTCRoomInfos.LocalAudioMuted ? Visibility.Visible : Visibility.Collapsed;
                HoverAudioOn.Visibility = XRTCRoomInfos.LocalAudioMuted ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                if ((localRole.IsLianXiHost() || localRole.IsHost()))
                {
                    SwitchMicBtn.Visibility = Visibility.Visible;
                    var attendee = XRTCRoomInfos.GetXUserInfo(GetAccountId());
                    if (!attendee.isEmpty())
                    {
                        HoverAudioOff.Visibility = attendee.audioAvailable ? Visibility.Collapsed : Visibility.Visible;
                        HoverAudioOn.Visibility = attendee.audioAvailable ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
               
            }
        }
    }
}
