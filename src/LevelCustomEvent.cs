using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of scripted actions set up on a level object in the inspector (switching triggers and
/// exits, sending signals, leaving the level, ...) and performed together when the event fires.
/// </summary>
[Serializable]
public class LevelCustomEvent
{
    [SerializeField] private List<CustomEventAction> actions = new List<CustomEventAction>();

    /// <summary>
    /// Runs the actions in list order. The callbacks are handed to each action: onExitRequested
    /// for actions that leave the level and onSignalSent for actions that send a signal; either
    /// may be null, in which case those actions do nothing.
    /// </summary>
    public void Perform(Action onExitRequested = null, Action<string> onSignalSent = null)
    {
        if (actions == null)
        {
            return;
        }

        // A copy is walked, so an action that edits this event does not break the loop.
        foreach (CustomEventAction action in actions.ToArray())
        {
            action?.Perform(onExitRequested, onSignalSent);
        }
    }

    /// <summary>
    /// Appends an action that requests the level exit; each call adds another one.
    /// </summary>
    public void AddLevelEndAction()
    {
        if (actions == null)
        {
            actions = new List<CustomEventAction>();
        }

        CustomEventAction levelEndAction = new CustomEventAction();
        levelEndAction.SetAsLevelEndAction();
        actions.Add(levelEndAction);
    }

    /// <summary>
    /// Draws a line from the owner to every object an action targets.
    /// </summary>
    public void DrawConnectionsGizmos(Vector3 from)
    {
        if (actions == null)
        {
            return;
        }

        Color previousColor = Gizmos.color;
        Gizmos.color = LevelToolsColors.EventConnectionColor;
        foreach (CustomEventAction action in actions)
        {
            if (action != null && action.TargetObject != null)
            {
                Gizmos.DrawLine(from, action.TargetObject.transform.position);
            }
        }
        Gizmos.color = previousColor;
    }
}
