using UnityEngine;

namespace MibeNo.CharacterActionsSystem
{
    /// <summary>
    /// Base of the actions that are components of a character. It names the action after its
    /// class, which is what the debug panel and the interrupt log show.
    /// </summary>
    public abstract class CharacterActionBase : MonoBehaviour, ICharacterAction
    {
        public virtual string Name => GetType().Name;
    }
}
