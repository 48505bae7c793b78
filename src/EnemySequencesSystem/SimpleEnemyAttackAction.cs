/*
 * Base MonoBehaviour for enemy attacks that are prepared on one window close and resolved later.
 * Prepare goes through a CharacterActionBehaviour that interrupts the character's other actions.
 * It starts a timed progress lasting until two beats past the nearest beat and notifies the attack
 * components. Perform gathers targets, faces the direction, lets subclasses act before the hit,
 * runs the hit and builds a subclass result. Interrupt cancels the components and the timed
 * progress.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

namespace EnemySequencesSystem
{
    public abstract class SimpleEnemyAttackAction<TResult> : MonoBehaviour, IHasUser, IOneBeatAction, IInterruptableAction,
        ITimedAction, ICharacterAction, IHasAttackType, IAttackBlockable
    {
        [SerializeField] protected GameObject user;
        [SerializeField] private ActionTimeState actionTimeState;
        [SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
        [SerializeField] protected AttackLifeCycleComponents attackLifeCycleComponents;
        [SerializeField] protected EnemyAttackComponents enemyAttackComponents;
        [SerializeField] protected AttackHitComponents attackHitComponents;
        [SerializeField] protected AttackHit attackHit;
        [SerializeField] private CharacterActions characterActions;
        [SerializeField] private CharacterMovement characterMovement;
        /// <summary>
        /// Passed to StartProgress with each prepare, together with the time to the target beat.
        /// </summary>
        [SerializeField] private float uninterruptableDuration = 0.25f;
        
        private CharacterActionBehaviour characterActionBehaviour;
        public GameObject User => user;
        public AttackType AttackType => attackHit.AttackType;

        /// <summary>
        /// Read from the provider on every access, not cached.
        /// </summary>
        protected RythmContext RhythmContext => rhythmContextProvider.Result.GetValue();

        public string Name => gameObject.name;
        
        /// <summary>
        /// Holds the target hits from one Perform.
        /// </summary>
        public class AttackResult
        {
            public IReadOnlyList<TargetHit> TargetHits { get; }

            public AttackResult(IReadOnlyList<TargetHit> targetHits)
            {
                TargetHits = targetHits;
            }
        }

        private void Awake()
        {
            // Its condition always returns true, so Prepare's body is never blocked by that check.
            this.characterActionBehaviour =
                new CharacterActionBehaviour(() => true, this);
            characterActionBehaviour.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
        }

        protected abstract Entity[] GetTargets(Vector2 direction);
        
        /// <summary>
        /// The steps run in order: aim, PrePerform, lifecycle and enemy components, then the hit. A
        /// subclass therefore acts in PrePerform before any damage is resolved.
        /// </summary>
        public virtual TResult Perform(TimedEvent timedEvent, Vector2 direction, AttackResponse attackResponse,
            double time)
        {
            var targets = GetTargets(direction);

            characterMovement.FaceDirection(direction, false);
            
            PrePerform(direction, targets);
            
            attackLifeCycleComponents.OnPerform(targets);
            enemyAttackComponents.OnPerform(targets);
            // Passes the event, response and time on to the enemy components before the hit is
            // computed.
            enemyAttackComponents.OnNextWindowClose(timedEvent,attackResponse, time);

             // The three true flags are fixed for every subclass; hit components then receive the
             // resulting target hits.
             var hitResult =attackHit.PerformAttack(targets, timedEvent, attackResponse, true, true, true);
             attackHitComponents.OnHitResult(hitResult.TargetHits, true);

             return CreateResult(hitResult, timedEvent, attackResponse);
        }

        protected abstract TResult CreateResult(AttackHit.Result attackHitResult, TimedEvent timedEvent, AttackResponse attackResponse);

        protected virtual void PrePerform(Vector2 direction, Entity[] targets)
        {
        }

        protected virtual void OnPrepare(TimedEvent timedEvent)
        {
        }
        
        protected virtual void OnVisualPrepare(TimedEvent timedEvent)
        {
        }

        public void Prepare(TimedEvent timedEvent)
        {
          // Work runs through the behaviour, so the interrupt policy set in Awake applies first.
          // Awake must therefore have run before Prepare.
          characterActionBehaviour.Perform(() =>  
          { var progressTime = RhythmContext.BeatSystem.GetTimeToBeat(RhythmContext.BeatSystem.GetClosestBeat() + 2);
            actionTimeState.StartProgress(progressTime, uninterruptableDuration);
            enemyAttackComponents.OnWindowClose(timedEvent);
            enemyAttackComponents.OnPrepare(timedEvent);
            OnPrepare(timedEvent);
          });
        }

        public void VisualPrepare(TimedEvent timedEvent)
        {
            enemyAttackComponents.OnBeat(timedEvent);
            OnVisualPrepare(timedEvent);
        }

        /// <summary>
        /// Ignores interruptionSource.
        /// </summary>
        public void Interrupt(object interruptionSource)
        {
            attackLifeCycleComponents.OnInterrupt();
            enemyAttackComponents.OnInterrupt();
            actionTimeState.Cancel();
        }

        public bool IsInProgress()
        {
            return actionTimeState.InProgress;
        }

        public bool IsResponseCorrect(AttackResponse attackResponse)
        {
            // A null response counts as incorrect; otherwise the answer is whether it can block
            // this attack's type.
            return attackResponse != null && attackResponse.CanBlockAttackType(AttackType);
        }
    }
}
