/*
 * Runs a clash in which this character plays an offence or counter-offence animation until the
 * clash is released. StartClash goes through a CharacterActionBehaviour. Its condition holds when
 * no high-priority action is running or when one of the simultaneous actions is in progress. Its
 * interrupt list is every interruptable action except those simultaneous ones. ReleaseClash or
 * Interrupt ends the clash: it calls OnFinish and then the callback given to StartClash, passing
 * ClashReleaseData that tells whether the release was on beat or came from an interruption.
 */
using DG.Tweening;
using System;
using System.Linq;
using MibeNo.Animations;
using MibeNo.CharacterActionsSystem;
using UnityEngine;
using Assets.IUnified;

/// <summary>
/// Immutable outcome passed to the clash callback. Interrupt always sends OnBeat false and
/// Interrupted true.
/// </summary>
public class ClashReleaseData
{
    public bool OnBeat { get; }
    public bool Interrupted { get; }

    public ClashReleaseData(bool onBeat, bool interrupted)
    {
        OnBeat = onBeat;
        Interrupted = interrupted;
    }
}


public abstract class ClashActionBase : CharacterActionBase, IInterruptableAction
{
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private IInterruptableActionCtr[] simultaneousActions;
    [SerializeField] private CharacterActionsContext characterActionsContext;
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private ClashBreakActionBase clashBreakAction;

    private Action<ClashReleaseData> OnReleased { get; set; }

    private CharacterActionBehaviour characterAction;

    public bool InProgress { get; private set; }

    protected abstract IAnimation GetOffenceAnimation(CharacterAnimations characterAnimations);
    protected abstract IAnimation GetCounterOffenceAnimation(CharacterAnimations characterAnimations);


    private void Awake()
    {
        characterAction = new CharacterActionBehaviour(
            () => characterActionsContext.NoHighPriorityActionsInProgress()
                || simultaneousActions.Any(x => x.Result.IsInProgress()),
            this);
        // The list is rebuilt on every interruption, so the simultaneous actions are always left
        // running.
        characterAction.SetInterruptBehaviour(new SimpleInterruptBehaviour(
            () => characterActions.InterruptableActions.Except(simultaneousActions.Select(x => x.Result)).ToList()));
    }

    public bool IsInProgress()
    {
        return InProgress;
    }

    public void StartClash(Action<ClashReleaseData> onReleased, bool attacker)
    {
        characterAction.Perform(() =>
        {
            InProgress = true;
            OnStart();

            if (attacker)
            {
                GetOffenceAnimation(characterAnimations).Play();
            }
            else
            {
                GetCounterOffenceAnimation(characterAnimations).Play();
            }

            // The handler removes itself before invoking, so each StartClash callback fires at
            // most once. If StartClash runs twice before a release, both callbacks fire on that
            // release.
            OnReleased += OnReleasedHandler;
            void OnReleasedHandler(ClashReleaseData clashReleaseData)
            {
                OnReleased -= OnReleasedHandler;
                onReleased?.Invoke(clashReleaseData);
            }
        });
    }

    public void ReleaseClash(bool onBeat)
    {
        ReleaseClash(new ClashReleaseData(onBeat, false));
    }

    public void ReleaseClash(ClashReleaseData releaseData)
    {
        // Makes a second release, or an Interrupt after release, a no-op that sends no callback.
        if (InProgress == false) return;

        InProgress = false;

        // OnFinish runs before the callback, so subclasses are finished before the caller reacts.
        OnFinish();
        OnReleased?.Invoke(releaseData);
    }

    public void Interrupt(object interruptionSource)
    {
        ReleaseClash(new ClashReleaseData(false, true));
    }

    protected virtual void OnStart() { }
    protected virtual void OnFinish() { }


    [Serializable]
    private class IInterruptableActionCtr : IUnifiedContainer<IInterruptableAction> { }
}
