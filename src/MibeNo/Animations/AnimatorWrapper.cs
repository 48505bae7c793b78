/*
 * Wraps a Unity Animator so that every trigger, play or cross-fade call first clears all triggers
 * registered with it, leaving at most the newly requested trigger pending. Every call targets the
 * layer named "Base Layer". Animation classes register their triggers when they are constructed
 * and then drive the animator only through this wrapper.
 */
using System.Collections.Generic;
using MibeNo.Utility;
using UnityEngine;

namespace MibeNo.Animations
{
    public class AnimatorWrapper
    {
        private Animator animator;
        /// <summary>
        /// This is a set, so registering the same name twice keeps a single entry.
        /// </summary>
        private HashSet<string> triggers = new HashSet<string>();

        public AnimatorWrapper(Animator animator)
        {
            this.animator = animator;
        }

        public void RegisterTrigger(string trigger)
        {
            triggers.Add(trigger);
        }

        public void SetTrigger(string trigger)
        {
            // Clearing first stops a trigger that was set earlier but not yet consumed from firing
            // after this one.
            ResetAllTriggers();

            animator.SetTrigger(trigger);
        }

        private void ResetAllTriggers()
        {
            foreach (var trigger in triggers)
            {
                animator.ResetTrigger(trigger);
            }
        }

        public void PlayStateNormalized(string state, float normalizedTime = 0)
        {
            ResetAllTriggers();
            animator.Play(state, animator.GetLayerIndex("Base Layer"), normalizedTime);
        }

        public void CrossFadeState(string state, float duration, float stateOffset = 0)
        {
            ResetAllTriggers();
            // The duration and offset are in seconds, because CrossFadeInFixedTime works in fixed
            // time.
            animator.CrossFadeInFixedTime(state, duration, animator.GetLayerIndex("Base Layer"), stateOffset);
        }

        public bool IsStatePlaying(string state)
        {
            return AnimatorUtils.IsStatePlaying(animator, "Base Layer", state);
        }

        public bool IsStateCurrent(string state)
        {
            // During a transition the current state info still describes the source state, so this
            // stays true for the state being left.
            return animator.GetCurrentAnimatorStateInfo(animator.GetLayerIndex("Base Layer")).IsName(state);
        }

        public bool IsInTransition()
        {
            return animator.IsInTransition(animator.GetLayerIndex("Base Layer"));
        }
    }
}
