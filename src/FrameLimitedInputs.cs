/*
 * Queues one-shot callbacks for each button input. In any frame where an input was pressed, only
 * the oldest queued callback for that input runs and is removed, so several subscriptions are used
 * up one press at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FrameLimitedInputs : MonoBehaviour
{
	private Dictionary<InputActionsSystem.IButtonInputAction, List<Action>> inputToActionsMap = new Dictionary<InputActionsSystem.IButtonInputAction, List<Action>>();

	public void SubscribeOneShotAction(InputActionsSystem.IButtonInputAction inputAction, Action actionToPerform)
	{
		if (!inputToActionsMap.ContainsKey(inputAction))
		{
			inputToActionsMap.Add(inputAction, new List<Action>());
		}
		inputToActionsMap[inputAction].Add(actionToPerform);
	}

	/// <summary>
	/// Removes only the first matching entry; an unknown input or callback is ignored.
	/// </summary>
	public void UnsubscribeOneShotAction(InputActionsSystem.IButtonInputAction inputAction, Action actionToPerform)
	{
		if (inputToActionsMap.TryGetValue(inputAction, out var value))
		{
			value.Remove(actionToPerform);
		}
	}

	private void Update()
	{
		// The loop runs over a copy of the map, so a callback that subscribes to a new input does
		// not break the enumeration.
		foreach (var (inputAction, list) in new List<KeyValuePair<InputActionsSystem.IButtonInputAction, List<Action>>>(inputToActionsMap))
		{
			if (inputAction.WasPressedThisFrame && list.Count > 0)
			{
				// The action is removed before it runs, so an action that changes this input's list
				// cannot shift which entry RemoveAt(0) drops.
				var action = list[0];
				list.RemoveAt(0);
				action.Invoke();
			}
		}
	}
}
