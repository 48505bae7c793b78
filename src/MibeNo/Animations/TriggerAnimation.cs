/*
 * Fires a single animator trigger through the wrapper and can run a callback just before it.
 */
using System;

namespace MibeNo.Animations
{
    public class TriggerAnimation : IAnimation
    {
        private readonly AnimatorWrapper animatorWrapper;
        private readonly string trigger;
        private readonly Action onBeforeTrigger;

        public TriggerAnimation(AnimatorWrapper animatorWrapper, string trigger, Action onBeforeTrigger = null)
        {
            this.animatorWrapper = animatorWrapper;
            this.trigger = trigger;
            this.onBeforeTrigger = onBeforeTrigger;

            // Registering here lets the wrapper clear this trigger whenever any other trigger or
            // state is played.
            animatorWrapper.RegisterTrigger(trigger);
        }

        public void Play()
        {
            onBeforeTrigger?.Invoke();
            animatorWrapper.SetTrigger(trigger);
        }
    }
}
