/*
 * Decides which of a character's timed actions count as low priority, and clears the way for
 * attacks. A timed action is low priority if it is in the serialized low-priority list, or if it
 * is an in-progress chained action that reports CanInterrupt. The NoHighPriority checks ask
 * whether anything else is running. AttackPrepare interrupts the interruptable actions of
 * CharacterActions but spares any whose registered blocker is active for the given timed event. It
 * then plays the prepare animation after a short delay when no blocker prevents it. The entity's
 * death stops a pending delayed animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MibeNo.CharacterActionsSystem;
using UnityEngine;
using Utility;
using Assets.IUnified;

public class CharacterActionsContext : MonoBehaviour
{
    [Serializable]
    public class IInterruptableActionCtr : IUnifiedContainer<IInterruptableAction> { }


    /// <summary>
    /// Pairs an interruptable action with a predicate over the timed event. While the predicate is
    /// true, AttackPrepare does not interrupt that action and, in most cases, skips the default
    /// prepare animation.
    /// </summary>
    public class AttackPrepareBlocker
    {
        private System.Func<TimedEvent, bool> blockIsActive;
        public IInterruptableAction SourceAction { get; }

        public AttackPrepareBlocker(IInterruptableAction sourceAction, System.Func<TimedEvent, bool> blockIsActive)
        {
            SourceAction = sourceAction;
            this.blockIsActive = blockIsActive;
        }

        public bool BlockIsActive(TimedEvent timedEvent)
        {
            return blockIsActive(timedEvent);
        }
    }


    [SerializeField] private Entity entity;
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private IInterruptableActionCtr[] lowPriorityActions;

    private List<AttackPrepareBlocker> attackPrepareBlockers = new();
    private HashSet<IInterruptableAction> lowPriorityActionsSet = new();
    private Coroutine delayedAnimationCoroutine;

    void Awake()
    {
        // The set is built once here, so IsActionLowPriority does not see later changes to the
        // array, while GetLowPriorityActions reads the array on every call.
        lowPriorityActionsSet = new HashSet<IInterruptableAction>(lowPriorityActions.Select(x => x.Result));

        if(entity != null)
        {
            // Stops a prepare animation that is still waiting, so it does not play after death.
            // Only the most recent coroutine is held, because each delayed call overwrites the
            // field.
            entity.OnDied += () =>
            {
                if(delayedAnimationCoroutine != null)
                {
                    StopCoroutine(delayedAnimationCoroutine);
                    delayedAnimationCoroutine = null;
                }
            };
        }
    }

    /// <summary>
    /// A new array is built on each call. A chained action that is also in the static list appears
    /// twice.
    /// </summary>
    public IReadOnlyList<IInterruptableAction> GetLowPriorityActions()
    {
        var staticLowPriorityActions = lowPriorityActions.Select(x => x.Result);
        var lowPriorityChainedActions = characterActions
            .GetActionsInProgress()
            .OfType<IChainedAction>()
            .Where(x => x.CanInterrupt);
        return staticLowPriorityActions
            .Concat(lowPriorityChainedActions)
            .ToArray();
    }

    public bool IsActionLowPriority(ITimedAction action)
    {
        // The explicit type argument binds this to the LINQ extension, because the set's own
        // Contains takes an IInterruptableAction and the argument is an ITimedAction.
        if (lowPriorityActionsSet.Contains<ITimedAction>(action))
            return true;

        // Chained actions count as low priority only while they are running.
        if (action.IsInProgress() && action is IChainedAction chainedAction && chainedAction.CanInterrupt)
            return true;

        return false;
    }

    public bool NoHighPriorityActionsInProgress()
    {
        return NoHighPriorityActionsInProgressExcept();
    }

    /// <summary>
    /// True when every timed action is excepted, not in progress, or low priority. Exceptions are
    /// matched by reference, and with no arguments nothing is excepted.
    /// </summary>
    public bool NoHighPriorityActionsInProgressExcept(params ITimedAction[] exceptions)
    {
        return !characterActions.TimedActions.Exists(t =>
            Array.Exists(exceptions, exc => t == exc) == false && t.IsInProgress() && IsActionLowPriority(t) == false);
    }

    /// <summary>
    /// Makes preparations for an attack
    /// </summary>
    /// <param name="sourceAction">Action which triggered this</param>
    /// <param name="performAnimation">Performs the prepare animation</param>
    /// <param name="interruptSelf">
    /// If sourceAction is one of the actions which must be interrupted,
    /// should it be interrupted or not
    /// </param>
    public void AttackPrepare(ICharacterAction sourceAction, TimedEvent timedEvent, Action performAnimation, bool interruptSelf = true)
    {
        // The query is lazy, so the blockers are evaluated when the foreach runs. Except also
        // drops duplicate actions.
        var actionsToInterrupt = characterActions.InterruptableActions.Except(attackPrepareBlockers
            .Where(x => x.BlockIsActive(timedEvent))
            .Select(x => x.SourceAction));

        // With interruptSelf false, the source is spared even when it has no blocker.
        if (!interruptSelf && sourceAction is IInterruptableAction interruptableSourceAction)
        {
            actionsToInterrupt = actionsToInterrupt.Except(interruptableSourceAction);
        }


        foreach (var action in actionsToInterrupt)
        {
            action.Interrupt(sourceAction);
        }

        //Play default prepare animation if no actions which could be interrupted is playing prepare animation.
        if (attackPrepareBlockers.Any(x => x.BlockIsActive(timedEvent) && (x.SourceAction != sourceAction || !interruptSelf)) == false)
        {
            PerformPrepareAnimationDelayed(performAnimation);
        }
    }

    //Delays the prepare animation by 75 ms
    private void PerformPrepareAnimationDelayed(Action performAnimation)
    {
        delayedAnimationCoroutine = StartCoroutine(PerformPrepareAnimationDelayedCoro(performAnimation));
    }

    /// <summary>
    /// Blockers are only ever added, so each one stays in effect for the life of this component.
    /// </summary>
    public void RegisterAttackPrepareBlocker(AttackPrepareBlocker blocker)
    {
        attackPrepareBlockers.Add(blocker);
    }

    private IEnumerator PerformPrepareAnimationDelayedCoro(Action performAnimation)
    {
        // WaitForSeconds uses scaled time, so the 75 ms delay stretches or pauses with
        // Time.timeScale.
        yield return new WaitForSeconds(0.075f);
        performAnimation.Invoke();
    }
}
