/*
 * Base asset that brings its own background on screen through a controller, either animated or at
 * once.
 */
using UnityEngine;

namespace GameplayBackgrounds
{
    public abstract class BackgroundDefinition : ScriptableObject
    {
        public abstract void Show(BackgroundController backgroundController, BackgroundSwitchContext switchContext);
        public abstract void ShowInstant(BackgroundController backgroundController, BackgroundSwitchContext switchContext);
    }
}
