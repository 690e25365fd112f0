/*
 * A user control shown inside a popup that displays the current meeting's number, title, join
 * link, password and start time, and copies a formatted invitation to the clipboard.
 * UpdateMeetingInfoPopup must run before the copy handler, because it stores the Popup that the
 * handler closes. Copying a locked meeting goes through a dialog instead: hosts get one that can
 * unlock and then run CopyOpt, and others get a notice only. CopyOpt is internal and static and
 * reads only GlobalMeetingInfo, so it works without an instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using lansaTor.Controllers;
using log4net;

namespace lansaTor.InviteModule;

public partial class InvitePopup : UserControl
{  
    private static readonly ILog Log = LogManager.GetLogger(typeof(InvitePopup));
    /// <summary>
    /// Set by UpdateMeetingInfoPopup and cleared in Btn_Copy; it is null before the first update.
    /// </summary>
    private Popup popup;
    public InvitePopup()
    {
        InitializeComponent();
    }
    public void UpdateMeetingInfoPopup(Popup meeting_info_pop)
    {
        popup= meeting_info_pop;
        if (GlobalMeetingInfo.Meeting != null)
        {
            Meeting_Pmi.Text = "会议号：" + GlobalMeetingInfo.Meeting.Pmi;
            Meeting_Title.Text = GlobalMeetingInfo.Meeting.Title;
            Meeting_Link.Text = GlobalMeetingInfo.Meeting.JoinUrl;
            // This overwrites the labelled text set above, so the field ends up showing the bare
            // meeting number.
            Meeting_Pmi.Text = GlobalMeetingInfo.Meeting.Pmi.ToString();
            Meeting_Pwd.Text = GlobalMeetingInfo.Meeting.Password ?? "";

            // StartTime holds Unix milliseconds; a value of zero or less leaves the previous text
            // in place. Otherwise the time is shown in local time as yyyy-MM-dd HH:mm.
            if (GlobalMeetingInfo.Meeting.StartTime > 0)
            {
                var dto = DateTimeOffset.FromUnixTimeMilliseconds(GlobalMeetingInfo.Meeting.StartTime);
                var dtLocal = dto.ToLocalTime();
                Start_Time.Text = dtLocal.ToString("yyyy-MM-dd HH:mm");
            }

            // Third-party meetings hide the invite link row.
            InviteLink.Visibility = GlobalMeetingInfo.IsThirdParty ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    private void Btn_Copy(object sender, MouseButtonEventArgs e)
    {
        // The popup is closed and its reference dropped before any checks, so it closes even when
        // nothing ends up copied.
        popup.IsOpen = false;
        popup = null;
        if (GlobalMeetingInfo.Meeting != null)
        {
            if (GlobalMeetingInfo.Meeting.IsLock)
            {
                string TipsType = "复制会议信息";

                // Hosts, by either check, get the dialog that can unlock; it sends the unlock
                // command and then runs CopyOpt.
                if (GlobalMeetingInfo.IsHost() || GlobalMeetingInfo.IsLianXiHost())
                {
                    var mainWindow = MainWindow.Instance();
                    LockHostTips lockHostTips = new LockHostTips
                    {
                        Owner = mainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        ShowInTaskbar = false,
                        Topmost = true,
                        TipsType = TipsType,
                        OptType = "复制",
                        OptAct = CopyOpt

                    };
                    lockHostTips.ShowDialog();
                }
                else
                {
                    var mainWindow = MainWindow.Instance();
                    LockAttendeeTips lockAttendeeTips =  new LockAttendeeTips
                    {
                        Owner = mainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        ShowInTaskbar = false,
                        Topmost = true,
                        TipsType = TipsType

                    };
                    lockAttendeeTips.ShowDialog();
                }
                // Returning here means a locked meeting's invitation is copied only through the
                // host dialog's action.
                return;
            }
            CopyOpt();
        }
    }

    internal static void CopyOpt()
    {
        UriBuilder uriBuilder = new UriBuilder(GlobalMeetingInfo.Meeting.JoinUrl);
        string copyLink = uriBuilder.Scheme + "://" + uriBuilder.Host + "/download.html";
        string copyContext = "";
        // Third-party invitations leave out the join link and download address. Both templates
        // begin with the local user's attendee name, looked up by account id.
        if (GlobalMeetingInfo.IsThirdParty)
        {
            copyContext = "{0} 邀请您加入【{1}】\n\n会议号：{2} 会议密码: {3}";
            copyContext = String.Format(copyContext,
            GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId).name,
            GlobalMeetingInfo.Meeting.Title,
            GlobalMeetingInfo.Meeting.Pmi,
            GlobalMeetingInfo.Meeting.Password);
        }
        else
        {
            copyContext = "{0} 邀请您加入【{1}】\n\n点击链接直接加入会议：{2}\n\n会议号：{3} 会议密码: {4}\n\n最新版本下载地址：{5}";
            copyContext = String.Format(copyContext,
            GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId).name,
            GlobalMeetingInfo.Meeting.Title,
            GlobalMeetingInfo.Meeting.JoinUrl,
            GlobalMeetingInfo.Meeting.Pmi,
            GlobalMeetingInfo.Meeting.Password,
            copyLink);
        }

        // Setting the clipboard can throw when another process holds it. The failure is logged and
        // shown as a tip instead of propagating.
        try {
            Clipboard.SetDataObject(copyContext);
            InternalEvents.TriggerMainWindowTopTipChanged("复制成功");
        }catch(Exception e) {
            Log.Info("打开剪切板异常" + e?.Message);
            InternalEvents.TriggerMainWindowTopTipChanged("复制失败");
        }
    }
}
