/*
 * Wraps scenario steps as timeline actions, each with a Play that takes a completion callback and
 * a Cancel. Some actions finish at once, others pass the callback on to CommonScenarioUtility, an
 * external event, a beat-driven BeatPlayer or a DOTween delayed call, so each decides for itself
 * when the next step may start. StartDespawnSequence, for example, builds a BeatsTimelineAction
 * from a despawn sequence, appends it to a fresh TimelinePlayer and plays it.
 */
using System;
using DG.Tweening;
using MibeNo.Dialogues;
using UnityEngine;
using UnityEngine.Video;
using MibeNo.MovementSystems;

public class CallbackTimelineAction : ITimelinePlayerAction
{
    private Action callback;

    public CallbackTimelineAction(Action callback)
    {
        this.callback = callback;
    }

    public void Play(Action onFinished)
    {
        // Completes synchronously; Cancel has nothing to undo.
        callback();
        onFinished?.Invoke();
    }

    public void Cancel()
    {
        
    }
}

public class CombatTimelineAction : ITimelinePlayerAction
{
    private readonly CommonScenarioUtility commonScenarioUtility;
    private readonly EnemiesGroupsSpawner.Config enemiesConfig;
    private readonly Player player;

    public CombatTimelineAction(CommonScenarioUtility commonScenarioUtility, EnemiesGroupsSpawner.Config enemiesConfig, Player player)
    {
        this.commonScenarioUtility = commonScenarioUtility;
        this.enemiesConfig = enemiesConfig;
        this.player = player;
    }

    public void Play(Action onFinished)
    {
    }

    public void Cancel()
    {
        
    }
}

public class ShowDialogueTimelineAction : ITimelinePlayerAction
{
    private readonly CommonScenarioUtility commonScenarioUtility;
    private readonly Dialogue dialogue;

    public ShowDialogueTimelineAction(CommonScenarioUtility commonScenarioUtility, Dialogue dialogue)
    {
        this.commonScenarioUtility = commonScenarioUtility;
        this.dialogue = dialogue;
    }

    public void Play(Action onFinished)
    {
        // Finishes immediately if the dialogue is null.
        commonScenarioUtility.ShowDialogue(dialogue, onFinished);
    }

    public void Cancel()
    {
        
    }
}

public class TutorialPopupTimelineAction : ITimelinePlayerAction
{
    private readonly CommonScenarioUtility commonScenarioUtility;
    private readonly TutorialPopupContentData popupContent;
    private readonly VideoPlayer tutorialVideoPlayer;

    public TutorialPopupTimelineAction(CommonScenarioUtility commonScenarioUtility, TutorialPopupContentData popupContent, VideoPlayer tutorialVideoPlayer)
    {
        this.commonScenarioUtility = commonScenarioUtility;
        this.popupContent = popupContent;
        this.tutorialVideoPlayer = tutorialVideoPlayer;
    }

    public void Play(Action onFinished)
    {
        // This early return skips the extra input block below, so with tutorials off the step
        // finishes with the player untouched.
        if (!GlobalSettings.TutorialsEnabled)
        {
            onFinished?.Invoke();
            return;
        }
        
        // With null content ShowTutorialPopup calls this callback at once without disabling the
        // player, so only this one short input block runs before finishing.
        commonScenarioUtility.ShowTutorialPopup(
            popupContent, () =>
            {
                // Adds a second short input block on top of the one ShowTutorialPopup already
                // starts.
                commonScenarioUtility.PopupClosedTemporaryPlayerDisable();
                onFinished?.Invoke();
            }, tutorialVideoPlayer
        );
    }

    public void Cancel()
    {
        
    }
}

public class CustomFinishTimelineAction : ITimelinePlayerAction
{
    private readonly Action action;
    private readonly ActionReference onFinished;
    /// <summary>
    /// Holds the handler that is currently subscribed so Cancel can remove it; it is null before
    /// Play and after the event has fired.
    /// </summary>
    private Action subscribedHandler;

    public CustomFinishTimelineAction(Action action, ActionReference onFinished)
    {
        this.action = action;
        this.onFinished = onFinished;
    }

    /// <summary>
    /// Completion is seen when the external event fires, during or after the action call; the
    /// subscription is removed once it fires.
    /// </summary>
    public void Play(Action onFinished)
    {
        // Declared before it is assigned so the lambda can refer to itself when unsubscribing.
        Action handler = null;
        handler = () =>
        {
            this.onFinished.Unsubscribe(handler);
            // The check keeps a handler from an earlier Play on the same instance from clearing
            // the handler of a later Play.
            if (subscribedHandler == handler) subscribedHandler = null;
            // This is the Play parameter; the event field is reached only through this.
            onFinished?.Invoke();
        };
        subscribedHandler = handler;
        // Subscribing before running the action matters: if the action raised the event
        // synchronously before the handler was attached, completion would never be seen.
        this.onFinished.Subscribe(handler);
        action();
    }

    public void Cancel()
    {
        if (subscribedHandler != null) this.onFinished.Unsubscribe(subscribedHandler);
        subscribedHandler = null;
    }
}

public class BeatsTimelineAction : ITimelinePlayerAction
{
    /// <summary>
    /// A new BeatPlayer is made on each Play and is null before the first one, which the
    /// null-conditional in Cancel handles.
    /// </summary>
    private BeatPlayer beatPlayer;
    private ActionReference beatEvent;
    private Action[] actions;

    public BeatsTimelineAction(ActionReference beatEvent, Action[] actions)
    {
        this.beatEvent = beatEvent;
        this.actions = actions;
    }

    public void Play(Action onFinished)
    {
        beatPlayer = new BeatPlayer(beatEvent);
        // Action i runs on beat i, so array order is beat order.
        for (var i = 0; i < actions.Length; i++)
            beatPlayer.AddAction(actions[i], i);

        // For the three-entry spawn sequence, the entries go in at beats 0, 1 and 2; BeatPlayer
        // then decides when onFinished runs.
        beatPlayer.Play(onFinished);
    }

    public void Cancel()
    {
        beatPlayer?.Cancel();

        // A cancelled instance can't be played again.
        beatEvent = null;
        actions = null;
    }
}

public class WaitTimelineAction : ITimelinePlayerAction
{
    private readonly float duration;
    /// <summary>
    /// Kept so Cancel can kill the pending delayed call before it fires, which also stops
    /// onFinished from running.
    /// </summary>
    private Tween delayedCallTween;

    public WaitTimelineAction(float duration)
    {
        this.duration = duration;
    }

    public void Play(Action onFinished)
    {
        delayedCallTween = DOVirtual.DelayedCall(
            duration, () => { onFinished?.Invoke(); }
        );
    }

    public void Cancel()
    {
        // Calling Cancel before Play passes a null tween to Kill.
        delayedCallTween.Kill();
    }
}
