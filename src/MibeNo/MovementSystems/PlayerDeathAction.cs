/*
 * Plays the player's death as a character action that interrupts all others. It has two paths: a
 * forward fall with a short slide, or a run-over reaction with sound and screen shake. Both paths
 * register unstoppable movement on the user's PhysicsState and schedule a one-second delayed call
 * that unregisters it and raises OnDeathFinished. Their tweens go into a tracker, which is kept in
 * step with the time context's pause state and killed by Stop or on destroy. Stop is the only
 * place that clears inProgress.
 */
using System;
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;
using Utility.Events;


namespace MibeNo.MovementSystems
{
    using Audio;
    using CharacterActionsSystem;
    
    public class PlayerDeathAction : CharacterActionBase, ITimedAction
    {
        [SerializeField] private ValueProvider<TimeContext> timeContextProvider;
        [SerializeField] private GameObject user;
        [SerializeField] private CharacterActions characterActions;
        [SerializeField] private CharacterAnimations characterAnimations;
        [SerializeField] private RanOverBehaviour ranOverBehaviour;
        [SerializeField] private Vector2Event ranOverDeathShake;
        [SerializeField] private SoundEffect ranOverSound;
        [SerializeField] private PlayerFX playerFX;
        
        private CharacterActionBehaviour characterAction;
        /// <summary>
        /// Set inside either perform callback and cleared only by Stop, so a finished death still
        /// reports in progress until Stop is called.
        /// </summary>
        private bool inProgress;

        private TimeContext TimeContext => timeContextProvider.Result.GetValue();
        public Action OnDeathFinished { get; set; }

        private readonly TweenTracker tweenTracker = new TweenTracker();
        
        private void Awake()
        {
            // The start condition always returns true, so death can begin from any state,
            // interrupting every action in characterActions.
            characterAction = new CharacterActionBehaviour(() => true, this);
            characterAction.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
        }

        private void Start()
        {
            TimeContext.OnPauseChanged += TimeContext_OnPauseChanged;
        }

        private void OnDestroy()
        {
            tweenTracker.KillTrackedTweens();
            TimeContext.OnPauseChanged -= TimeContext_OnPauseChanged;
        }

        private void TimeContext_OnPauseChanged(bool obj)
        {
            // On pause or unpause, the tracked tweens are brought into line with the current
            // TimeContext state.
            TimeContextUtils.UpdateTweenTracker(TimeContext, tweenTracker);
        }

        public void Perform()
        {
            // Guards only this entry; repeated deaths are ignored while one is running, but
            // PerformByRanOver has no such check.
            if (inProgress)
            {
                return;
            }
            
            characterAction.Perform(() =>
            {
                inProgress = true;
                characterAnimations.DeathFallForward.Play();
                // Slides the user 0.4 units along their facing direction over one second, matching
                // the delay of the callback below.
                var moveTween = user.transform.DOMove(user.transform.position + user.transform.forward * 0.4f, 1);
                
                var physicsState = user.GetComponent<PhysicsState>();
                // Paired with the unregister in the delayed call, or in Stop if the death is cut
                // short.
                physicsState.RegisterUnstoppableMovement();
                
                // After one second it releases the movement lock, kills the slide and notifies
                // listeners that death has finished.
                var callback = DOVirtual.DelayedCall(1, () =>
                {
                    physicsState.UnRegisterUnstoppableMovement();
                    moveTween.Kill();
                    OnDeathFinished?.Invoke();
                });
                // Tracking both tweens lets Stop or OnDestroy cancel them; if the callback is
                // killed first, OnDeathFinished is not raised.
                tweenTracker.Register(moveTween, callback);
            });
        }
        
        public void PerformByRanOver(Vector2 hitVelocity)
        {
            characterAction.Perform(() =>
            {
                inProgress = true;
                ranOverBehaviour.Perform(hitVelocity);
                ranOverSound.Play();
                // Shake keeps only the hit direction at length 0.2; for example, a velocity of (3,
                // 4) becomes (0.12, 0.16).
                ranOverDeathShake.RaiseEvent(hitVelocity.normalized * 0.2f);
                // Ground and direction indicators are hidden at once on this path.
                playerFX.HideIndicators();
                
                var physicsState = user.GetComponent<PhysicsState>();
                physicsState.RegisterUnstoppableMovement();
                
                var callback = DOVirtual.DelayedCall(1, () =>
                {
                    physicsState.UnRegisterUnstoppableMovement();
                    OnDeathFinished?.Invoke();
                });
                tweenTracker.Register(callback);
            });
        }

        
        public void Stop()
        {
            tweenTracker.KillTrackedTweens();
            // Stop calls unregister even when the delayed call has already done so.
            user.GetComponent<PhysicsState>().UnRegisterUnstoppableMovement();
            inProgress = false;
        }

        public bool IsInProgress()
        {
            return inProgress;
        }
    }
}
