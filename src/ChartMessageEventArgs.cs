/*
 * Event arguments that carry one chat message, set through the constructor and exposed as a
 * settable property.
 */
using lansaTor.Controllers;

namespace lansaTor
{
    public class ChartMessageEventArgs : System.EventArgs
    {
        public ChatMessage message { get; set; }

        public ChartMessageEventArgs(ChatMessage message)
        {
            this.message = message;
        }
    }
}
