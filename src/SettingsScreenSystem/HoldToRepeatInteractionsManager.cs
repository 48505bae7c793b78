using System;
using System.Collections.Generic;
using DG.Tweening;
using InputActionsSystem;

namespace SettingsScreenSystem
{
    /// <summary>
    /// Repeats an action while a button stays held: after holdToRepeatDelay the action runs, then
    /// again every repeatDelay, until the button is released or the repeat is killed. Runs on
    /// unscaled time, so it works while the game is paused. A new repeat for a button replaces the
    /// running one for that button.
    /// </summary>
    public class HoldToRepeatInteractionsManager
    {
        private readonly List<Interaction> interactions = new List<Interaction>();

        public void Create(IButtonInputAction inputAction, Action action, float holdToRepeatDelay, float repeatDelay)
        {
            for (int i = interactions.Count - 1; i >= 0; i--)
            {
                if (interactions[i].InputAction == inputAction)
                {
                    interactions[i].Kill();
                    interactions.RemoveAt(i);
                }
            }

            var interaction = new Interaction(inputAction, action, repeatDelay, x => interactions.Remove(x));
            interactions.Add(interaction);
            interaction.Start(holdToRepeatDelay);
        }

        public void KillAll()
        {
            foreach (Interaction interaction in interactions)
            {
                interaction.Kill();
            }

            interactions.Clear();
        }

        private class Interaction
        {
            private readonly Action action;
            private readonly float repeatDelay;
            private readonly Action<Interaction> onFinished;

            private Tween tween;
            private bool killed;

            public IButtonInputAction InputAction { get; }

            public Interaction(IButtonInputAction inputAction, Action action, float repeatDelay, Action<Interaction> onFinished)
            {
                InputAction = inputAction;
                this.action = action;
                this.repeatDelay = repeatDelay;
                this.onFinished = onFinished;
            }

            public void Start(float holdToRepeatDelay)
            {
                tween = DOVirtual.DelayedCall(holdToRepeatDelay, Tick, true);
            }

            /// <summary>
            /// A release is noticed at the next tick, which then ends the repeat without acting.
            /// </summary>
            private void Tick()
            {
                if (killed)
                {
                    return;
                }

                if (!InputAction.IsPressed)
                {
                    killed = true;
                    onFinished(this);
                    return;
                }

                action();

                if (!killed)
                {
                    tween = DOVirtual.DelayedCall(repeatDelay, Tick, true);
                }
            }

            public void Kill()
            {
                killed = true;

                if (tween.IsActive())
                {
                    tween.Kill();
                }
            }
        }
    }
}
