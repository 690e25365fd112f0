/*
 * Asks the user to confirm leaving or ending a meeting. The constructor checks whether the local
 * attendee in GlobalMeetingInfo has the host role. Hosts see the end panel and a hint to name a
 * new host, and other attendees see the leave panel. Each action raises the static
 * EndMeetingOperation event with an EndType value as an int and then closes the window.
 * Subscribers to the event carry out the leave or end.
 */
using System;
using System.Windows;
using System.Windows.Input;
using lansaTor.Controllers;
using lansaTor.Models;

namespace lansaTor.TipsModule
{
    public partial class EndMeetingDialog
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(EndMeetingDialog));
        /// <summary>
        /// Static, so one subscription receives events from every dialog instance; the sender
        /// passed is null.
        /// </summary>
        public static event EventHandler<EndMeetingArgs>  EndMeetingOperation;
        
       
        private static void EndOrLeaveMeeting(int state)
        {
            EndMeetingOperation?.Invoke(null, new EndMeetingArgs(state));
        }

        public EndMeetingDialog()
        {
            InitializeComponent();
            ShowInTaskbar = false;
            Topmost = true;
            
            bool isHost = IsHost();
            Title.Text = isHost? "结束会议":"离开会议";
            Tips.Text = isHost? "如您不想结束会议，请在离开会议前指定新的主持人。":"您确定离开会议么？";
            SetHostTips.Visibility = isHost? Visibility.Visible:Visibility.Collapsed;
            LeaveMeetingPanel.Visibility = isHost ? Visibility.Collapsed:Visibility.Visible;
            EndMeetingPanel.Visibility = isHost ? Visibility.Visible : Visibility.Collapsed;
        }

        private bool IsHost()
        {
            // Returns null when the local account is not among the attendees, and that case counts
            // as not host.
            var self=GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
            _log.Info($"结束会议判断自己是不是主持人，role:{self?.role}");
            return self != null ? self.role.IsHost() : false;
        }

        private void Btn_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }


        private void ClickEnd(object sender, MouseButtonEventArgs e)
        {
            // The role is checked again at click time, so if it changed after the dialog opened,
            // the type sent follows the current role.
            EndOrLeaveMeeting(IsHost() ? (int)EndMeetingArgs.EndType.End_Mt : (int)EndMeetingArgs.EndType.Leave_Mt);
            Close();
        }

        private void ClickLeave(object sender, MouseButtonEventArgs e)
        {
            // Leave always sends Leave_Mt, even for a host.
            EndOrLeaveMeeting((int)EndMeetingArgs.EndType.Leave_Mt);
            Close();
        }

        private void ClickCancel(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        
        private void CancelEnter(object sender, MouseEventArgs e)
        {
        }
    }

    public class EndMeetingArgs
    {
        public enum EndType
        {
            Leave_Mt = 0,
            End_Mt = 1,
        }

        /// <summary>
        /// Holds an EndType as int: 0 for leave, 1 for end.
        /// </summary>
        public int _state;

        public EndMeetingArgs(int state)
        {
            _state = state;
        }
    }
}
