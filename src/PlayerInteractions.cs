/*
 * Turns player input into rhythm-timed actions, movement and environment interaction. Start wraps
 * each timed action in an interaction object. Calling Perform on one checks its conditions, then
 * either runs its before-perform hooks and schedules the action on the beat, or passes the trigger
 * result to its off-beat handlers. Most wrappers get HandleOffBeatInteraction as that handler,
 * which shows the miss effect, plays a sound and raises OnOffBeatInteraction; four have their own
 * off-beat handling instead. The wrapper properties stay null until Start has run.
 */
using DG.Tweening;
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Audio;
using MibeNo.CharacterActionsSystem;
using UnityEngine;
using Utility;
using MibeNo.MovementSystems;
using static PlayerInteractions;

public class PlayerInteractions : MonoBehaviour
{
    [SerializeField] MovementController movementController;
    [SerializeField] CharacterMovement characterMovement;
    [SerializeField] CharacterActions characterActions;
    [SerializeField] PlayerActions playerActions;
    [SerializeField] PlayerTimedActions playerTimedActions;
    [SerializeField] ValueProvider<RythmContext> rythmContextProvider;
    [SerializeField] PlayerFX playerFX;
    [SerializeField] SoundEffect beatMissSound;

    [SerializeField] PlayerEnvironmentInteractions environmentInteractions;

    /// <summary>
    /// Raised after the miss effect and sound, only for misses that HandleOffBeatInteraction
    /// doesn't suppress.
    /// </summary>
    public event Action<TimedEventTriggerResult> OnOffBeatInteraction;

    /// <summary>
    /// Both resolve through the provider on every access instead of being cached.
    /// </summary>
    BeatActionsManager BeatActionsManager => rythmContextProvider.Result.GetValue().BeatActionsManager;
    RythmContext RhythmContext => rythmContextProvider.Result.GetValue();

    public TimedActionInteraction<Vector2> LightAttack { get; private set; }
    public TimedActionInteraction<Vector2> LightBlock { get; private set; }
    public TimedActionInteraction<Vector2> KickAttack { get; private set; }
    public TimedActionInteraction<Vector2> ShootAttack { get; private set; }
    public TimedActionInteraction<Vector2> Throw { get; private set; }
    public TimedActionInteraction<Vector2> DashOrJump { get; private set; }

    public TimedActionInteraction<Vector2> HeavyAttackPrepare { get; private set; }
    public TimedActionInteraction<Vector2> HeavyAttackRelease { get; private set; }

    public TimedActionInteraction ClashRelease { get; private set; }
    public TimedActionInteraction GrabClashRelease { get; private set; }

    void Start()
    {
        LightAttack = new TimedActionInteraction<Vector2>(playerTimedActions.LightAttack);

        LightBlock = new TimedActionInteraction<Vector2>(playerTimedActions.Parry);
        // Before-perform hooks run only when the action can be scheduled, so an on-beat parry
        // cancels a heavy attack while an off-beat one leaves it running.
        LightBlock.AddOnBeforePerformAction(playerActions.HeavyAttackAction.Cancel);

        KickAttack = new TimedActionInteraction<Vector2>(playerTimedActions.KickAttack);

        ShootAttack = new TimedActionInteraction<Vector2>(playerTimedActions.ShootAttack);

        Throw = new TimedActionInteraction<Vector2>(playerTimedActions.Throw);

        DashOrJump = new TimedActionInteraction<Vector2>(playerTimedActions.DashOrJump);
        DashOrJump.AddOnBeforePerformAction(playerActions.HeavyAttackAction.Cancel);
        // An off-beat dash or jump during a clash releases the clash instead of counting as a
        // miss.
        DashOrJump.AddOffBeatAction(triggerResult =>
        {
            if (playerActions.Clash.IsInProgress())
            {
                playerActions.Clash.ReleaseClash(false);
            }
            else
            {
                HandleOffBeatInteraction(triggerResult);
            }

        });

        HeavyAttackPrepare = new TimedActionInteraction<Vector2>(playerTimedActions.HeavyPrepare);

        HeavyAttackRelease = new TimedActionInteraction<Vector2>(playerTimedActions.HeavyRelease);
        // If the heavy attack can't be released, Perform does nothing at all: no scheduling and no
        // off-beat handling.
        HeavyAttackRelease.AddPerformCondition(() => playerActions.HeavyAttackAction.CanRelease());

        // An off-beat release still releases the heavy attack, passing the trigger result's hit
        // timed event, and shows no miss feedback.
        HeavyAttackRelease.AddOffBeatAction((triggerResult, direction) =>
        {
            playerActions.HeavyAttackAction.Release(direction, triggerResult.HitTimedEvent);
        });

        ClashRelease = new TimedActionInteraction(playerTimedActions.ClashRelease);
        ClashRelease.AddPerformCondition(() => playerActions.Clash.IsInProgress());
        // An off-beat clash release still releases the clash without miss feedback; the grab clash
        // below works the same way.
        ClashRelease.AddOffBeatAction(_ =>
        {
            playerActions.Clash.ReleaseClash(false);
        });

        GrabClashRelease = new TimedActionInteraction(playerTimedActions.GrabClashRelease);
        GrabClashRelease.AddPerformCondition(() => playerActions.GrabClash.IsInProgress());
        GrabClashRelease.AddOffBeatAction(_ =>
        {
            playerActions.GrabClash.ReleaseClash(false);
        });

        // Every interaction property not given its own off-beat handling above gets the default
        // miss feedback; the excluded four would otherwise be handled twice.
        var interactions = ReflectionUtility.GetPropertiesImplementingInterface<IBeatInteraction>(this)
            .Except(new IBeatInteraction[] { ClashRelease, GrabClashRelease, DashOrJump, HeavyAttackRelease });

        foreach (var interaction in interactions)
        {
            // The generic wrappers accept this single-argument handler through their adapting
            // overload, which drops the direction.
            interaction.AddOffBeatAction(HandleOffBeatInteraction);
        }
    }

    public void Move(Vector2 topDownDirection)
    {
        // Full speed unless the beat is occupied, a heavy attack is being channeled or any action
        // is running. In those cases the multiplier is 0 while a dash or jump occupies the beat,
        // 0.15 during a light attack, and 0 otherwise. For example, input (1, 0) during a light
        // attack moves by (0.15, 0).
        var multiplier = BeatActionsManager.BeatOccupied() ||
            playerActions.HeavyAttackAction.IsBeingChanneled() ||
            characterActions.AnyActionInProgress() ?
                            playerTimedActions.DashOrJump.OccupiesBeat() ? 
                                0f : 
                                playerActions.LightAttackAction.IsInProgress() || playerTimedActions.LightAttack.OccupiesBeat() ? 
                                    0.15f : 
                                    0f : 
                            1f;

        // When MovementAction can run, it gets the raw input and its normalized direction, and the
        // multiplier is not applied.
        if (playerActions.MovementAction.CanPerform())
        {
            playerActions.MovementAction.Perform(topDownDirection, topDownDirection.normalized);
        }
        else
        {
            playerActions.Move.Perform(topDownDirection * multiplier);
        }
    }

    /// <summary>
    /// Returns whether an interactable was present and was interacted with.
    /// </summary>
    public bool InteractWithEnvironment()
    {
        if (environmentInteractions.CurrentInteractable != null)
        {
            environmentInteractions.CurrentInteractable.Interact();
            return true;
        }

        return false;
    }

    void HandleOffBeatInteraction(TimedEventTriggerResult triggerResult)
    {
        // A miss is suppressed when the trigger result carries a latency-referred timed event
        // whose time range contains the current frame-start time.
        if (triggerResult.LatencyReferredTimedEvent != null &&
            triggerResult.LatencyReferredTimedEvent.TimeRange.ContainsTime(RhythmContext.TimeContext.TimeAtFrameStart))
        {
            return;
        }

        playerFX.ShowMiss();
        beatMissSound.Play();
        OnOffBeatInteraction?.Invoke(triggerResult);
    }

    /// <summary>
    /// Generic wrapper whose argument, a direction for the player actions, goes both to the
    /// scheduled action and to the off-beat handlers.
    /// </summary>
    public class TimedActionInteraction<T> : IBeatInteraction
    {
        readonly List<Action> beforePerformActions = new();
        readonly List<Action<TimedEventTriggerResult, T>> offBeatActions = new();
        readonly List<Func<bool>> startConditions = new();

        readonly PlayerTimedActions.ITimedAction<T> timedAction;

        public TimedActionInteraction(PlayerTimedActions.ITimedAction<T> timedAction)
        {
            this.timedAction = timedAction;
        }

        public void Perform(T arg)
        {
            // All stops at the first false condition; if any condition fails, nothing happens, not
            // even off-beat handling.
            if (startConditions.All(conditionCheck => conditionCheck()))
            {
                // The result from CanSchedule is what the off-beat handlers receive when
                // scheduling isn't possible.
                if (timedAction.CanSchedule(out var result))
                {
                    foreach (var action in beforePerformActions)
                    {
                        action();
                    }

                    timedAction.ScheduleIfOnBeat(arg);
                }
                else
                {
                    foreach (var action in offBeatActions)
                    {
                        action(result, arg);
                    }
                }
            }
        }

        public bool CanPerform(T arg)
        {
            // Checks the same two gates as Perform without running anything.
            return timedAction.CanSchedule(out _) &&
                startConditions.All(conditionCheck => conditionCheck());
        }

        public void AddOnBeforePerformAction(Action action)
        {
            beforePerformActions.Add(action);
        }

        public void AddPerformCondition(Func<bool> condition)
        {
            startConditions.Add(condition);
        }
        public void AddOffBeatAction(Action<TimedEventTriggerResult, T> action)
        {
            offBeatActions.Add(action);
        }

        /// <summary>
        /// Adapts a handler that ignores the argument; this overload is what lets the generic type
        /// implement IBeatInteraction.
        /// </summary>
        public void AddOffBeatAction(Action<TimedEventTriggerResult> action)
        {
            AddOffBeatAction((triggerResult, _) => action(triggerResult));
        }
    }

    /// <summary>
    /// Argument-less twin of the generic wrapper, used for the clash releases.
    /// </summary>
    public class TimedActionInteraction : IBeatInteraction
    {
        readonly List<Action> beforePerformActions = new();
        readonly List<Action<TimedEventTriggerResult>> offBeatActions = new();
        readonly List<Func<bool>> startConditions = new();

        readonly PlayerTimedActions.TimedAction timedAction;

        public TimedActionInteraction(PlayerTimedActions.TimedAction timedAction)
        {
            this.timedAction = timedAction;
        }

        public void Perform()
        {
            if (startConditions.All(conditionCheck => conditionCheck()))
            {
                if (timedAction.CanSchedule(out var result))
                {
                    foreach (var action in beforePerformActions)
                    {
                        action();
                    }

                    timedAction.ScheduleIfOnBeat();
                }
                else
                {
                    foreach (var action in offBeatActions)
                    {
                        action(result);
                    }
                }
            }
        }

        /// <summary>
        /// With scheduleRequired false, only the conditions are checked and beat timing is ignored.
        /// </summary>
        public bool CanPerform(bool scheduleRequired)
        {
            return startConditions.All(conditionCheck => conditionCheck()) &&
                (!scheduleRequired || timedAction.CanSchedule(out _));
        }

        public void AddOnBeforePerformAction(Action action)
        {
            beforePerformActions.Add(action);
        }

        public void AddPerformCondition(Func<bool> condition)
        {
            startConditions.Add(condition);
        }

        public void AddOffBeatAction(Action<TimedEventTriggerResult> action)
        {
            offBeatActions.Add(action);
        }
    }

    /// <summary>
    /// Wraps a plain callback with no beat timing, conditions or off-beat handling.
    /// </summary>
    public class BasicInteraction
    {
        readonly Action action;

        public BasicInteraction(Action action)
        {
            this.action = action;
        }

        public void Perform()
        {
            action();
        }
    }

    /// <summary>
    /// Common surface through which Start attaches the default miss handler to both wrapper kinds.
    /// </summary>
    interface IBeatInteraction
    {
        void AddOffBeatAction(Action<TimedEventTriggerResult> action);
    }
}
