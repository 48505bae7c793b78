using System;
using UnityEngine;

namespace Utility.Events
{
    /// <summary>
    /// An asset event that carries no value, e.g. "spawn the arena's enemies now".
    /// </summary>
    [CreateAssetMenu(menuName = "SO/Events/Void")]
    public class VoidEvent : ScriptableObject
    {
        public event Action OnEventRaised;

        public void RaiseEvent()
        {
            OnEventRaised?.Invoke();
        }
    }
}
