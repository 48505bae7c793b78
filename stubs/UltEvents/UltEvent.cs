// Stand-in for UltEvents.UltEvent (UltEvents, asset store): an event without arguments whose
// listeners are called on Invoke. Listeners are added at run time through DynamicCalls; the
// inspector's persistent calls don't exist here.
using System;
using UnityEngine;

namespace UltEvents
{
    [Serializable]
    public class UltEvent
    {
        [NonSerialized]
        private Action dynamicCalls;

        public event Action DynamicCalls
        {
            add => dynamicCalls += value;
            remove => dynamicCalls -= value;
        }

        // Each listener runs even when an earlier one throws; the exception is logged, as the
        // engine does for event callbacks.
        public void Invoke()
        {
            var calls = dynamicCalls;
            if (calls == null)
            {
                return;
            }
            foreach (Action call in calls.GetInvocationList())
            {
                try
                {
                    call();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
