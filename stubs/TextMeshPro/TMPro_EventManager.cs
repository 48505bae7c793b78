// Stand-in for TMPro.TMPro_EventManager and TMPro.FastAction (TextMeshPro): the text-changed
// event, called with the text component whose text was parsed again.
using System;
using System.Collections.Generic;

namespace TMPro
{
    public static class TMPro_EventManager
    {
        public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();
    }

    public class FastAction<A>
    {
        private readonly List<Action<A>> delegates = new List<Action<A>>();

        public void Add(Action<A> rhs)
        {
            if (!delegates.Contains(rhs))
            {
                delegates.Add(rhs);
            }
        }

        public void Remove(Action<A> rhs) => delegates.Remove(rhs);

        internal void Call(A a)
        {
            foreach (var action in delegates.ToArray())
            {
                // Exceptions are logged and the later handlers still run; TextMeshPro's FastAction
                // catches nothing, so a throw there ends the call.
                try
                {
                    action(a);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }
}
