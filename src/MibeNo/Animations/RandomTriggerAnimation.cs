/*
 * Plays one trigger picked at random from a fixed list. Each trigger gets its own
 * TriggerAnimation, which registers it with the wrapper, and all of them share the same
 * before-trigger callback.
 */
using System;
using System.Linq;
using Utility;

namespace MibeNo.Animations
{
    public class RandomTriggerAnimation : IAnimation
    {
        private TriggerAnimation[] triggerAnimations;

        public RandomTriggerAnimation(AnimatorWrapper animatorWrapper, string[] possibleTriggers, Action onBeforeTrigger = null)
        {
            triggerAnimations = possibleTriggers.Select(x => new TriggerAnimation(animatorWrapper, x, onBeforeTrigger)).ToArray();
        }

        public void Play()
        {
            RandomUtility.RandomElement(triggerAnimations).Play();
        }
    }
}
