/*
 * Event data for an account leaving a meeting: the meeting id, the leave type listed below and a
 * reason text.
 */
using System;

namespace lansaTor.Controllers
{
    public class WaitLeaveEventArgs : EventArgs
    {
        public long meetingId { get; set; }
        public string targetAccountId { get; set; }
        //异地登录踢下线：kickedOff
        //正常离开会议：attendeeLeave
        //会议结束：overtime
        public string type { get; set; }
        public string reason { get; set; }
    }
}
