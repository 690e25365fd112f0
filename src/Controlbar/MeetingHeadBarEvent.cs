/*
 * Relays layout and full-screen requests as a static integer event with no sender object.
 */
using System;

namespace lansaTor.Controlbar
{
    public class MeetingHeadBarEvent
    {
        public static event EventHandler<int>? SwitchModelEvent;

        public static void SwitchModel(int model)
        {
            SwitchModelEvent?.Invoke(null, model);
        }
    }
}
