/*
 * Event arguments that carry a list of chat messages, handed in through the constructor and
 * exposed as a settable property.
 */
using System.Collections.Generic;
using lansaTor.Controllers;

namespace lansaTor
{
    public class HistoryChartMessageEventArgs : System.EventArgs
    {

        public List<ChatMessage> messages { get; set; }

        public HistoryChartMessageEventArgs(List<ChatMessage> messages)
        {
            this.messages = messages;
        }
    }
}
