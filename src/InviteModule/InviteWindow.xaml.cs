/*
 * A standalone invitation window that, once loaded, fills its fields from the current meeting:
 * inviter, meeting number, password, join link and download address. Copying calls the CopyAct
 * delegate, which whoever creates the window must set. Copying is refused while the meeting is
 * locked, and the window closes after a successful copy.
 */
using System;
using log4net;
using System.Windows;
using System.Windows.Input;
using lansaTor.Controllers;
using lansaTor.Models;

namespace lansaTor.InviteModule;

public partial class InviteWindow : Window
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(InviteWindow));

    /// <summary>
    /// Captured on load; it stays null when there is no meeting, which turns Copy into a no-op.
    /// </summary>
    private Meeting meetingInfo;

    public Action CopyAct;

    public InviteWindow()
    {
        InitializeComponent();
        Loaded += Window_Loaded;
        ShowInTaskbar = false;
        Topmost = true;
        SourceInitialized += OnSourceInitialized;
    }

    private void OnSourceInitialized(object sender, EventArgs e)
    {
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        meetingInfo = GlobalMeetingInfo.Meeting;
        if (meetingInfo != null)
        {

            var inviteUser = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId).name;
            // Names longer than 16 characters are cut to their first 16 plus "..."; a 20-character
            // name loses its last four characters.
            if (inviteUser.Length > 16)
            {
                inviteUser = inviteUser.Substring(0, 16) + "...";
            }
            Invite_Title.Text = inviteUser + " 邀请您加入【" + meetingInfo.Title + "】";

            Meeting_Pmi.Text = meetingInfo.Pmi.ToString();
            Meeting_Pwd.Text = meetingInfo.Password ?? "";
            Meeting_Url.Text = meetingInfo.JoinUrl;

            UriBuilder uriBuilder = new UriBuilder(meetingInfo.JoinUrl);
            string linkPre = uriBuilder.Scheme + "://" + uriBuilder.Host;
            MeetingDownloadLink.Text = linkPre + "/download.html";
            // Third-party meetings hide both the invite link and the download address rows.
            InviteLink.Visibility = GlobalMeetingInfo.IsThirdParty ? Visibility.Collapsed : Visibility.Visible;
            DownloadUrl.Visibility = GlobalMeetingInfo.IsThirdParty ? Visibility.Collapsed : Visibility.Visible;

        }
    }

    private void Close_Window(object sender, MouseButtonEventArgs e)
    {
        Close();
    }

    private void Copy(object sender, RoutedEventArgs e)
    {
        if (meetingInfo == null) return;
        if (meetingInfo.IsLock)
        {
            InternalEvents.TriggerMainWindowTopTipChanged("操作失败，会议已锁定");
            return;
        }

        CopyAct();
        Close();
    }
}
