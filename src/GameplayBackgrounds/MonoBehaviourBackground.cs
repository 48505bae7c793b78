/*
 * Base for scene backgrounds. Subclasses supply animated and instant show and hide. The default
 * transitions hide this background and then show the new one.
 */
using UnityEngine;

namespace GameplayBackgrounds
{
    public abstract class MonoBehaviourBackground : MonoBehaviour
    {
        public abstract void Show(BackgroundSwitchContext switchContext);
        public abstract void ShowInstant(BackgroundSwitchContext switchContext);
        public abstract void Hide(BackgroundSwitchContext switchContext);
        public abstract void HideInstant(BackgroundSwitchContext switchContext);

        public virtual void GoTo(MonoBehaviourBackground newBackground, BackgroundSwitchContext switchContext)
        {
            // Going to itself does nothing, so asking for the current background again neither
            // hides nor reshows it.
            if (newBackground == this) 
            {
                return;
            }
            
            Hide(switchContext);
            newBackground.Show(switchContext);
        }
        
        public virtual void GoToInstant(MonoBehaviourBackground newBackground, BackgroundSwitchContext switchContext)
        {
            if (newBackground == this) 
            {
                return;
            }
            
            HideInstant(switchContext);
            newBackground.ShowInstant(switchContext);
        }
    }
}
