// Stand-in for UltEvents.UltEvent (UltEvents, asset store): an event whose calls are set up in the
// inspector. Those persistent calls are scene data that is not here, so Invoke has nothing to call.
using System;

namespace UltEvents
{
    [Serializable]
    public class UltEvent
    {
        public void Invoke()
        {
        }
    }
}
