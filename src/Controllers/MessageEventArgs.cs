/*
 * Event data with a command string and a payload that is resolved at runtime.
 */
using System;

namespace lansaTor.Controllers
{
    public class MessageEventArgs : EventArgs
    {
        public string command { get; set; }
        public dynamic data { get; set; }
    }
}
