/*
 * Event data for removing an account from a meeting, including who removed it.
 */
using System;

namespace lansaTor.Controllers
{
    public class WaitRemoveEventArgs : EventArgs
    {
        public string targetAccountId { get; set; }
        public long operatorAid { get; set; }
        public long meetingId { get; set; }
    }
}
