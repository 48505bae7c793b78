using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs each queued action once, one per input per frame, in subscription order.
/// </summary>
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

	public void UnsubscribeOneShotAction(InputActionsSystem.IButtonInputAction inputAction, Action actionToPerform)
	{
		if (inputToActionsMap.TryGetValue(inputAction, out var value))
		{
			value.Remove(actionToPerform);
		}
	}

	private void Update()
	{
		foreach (var (inputAction, list) in inputToActionsMap)
		{
			// Only the oldest action fires on a press; the others wait for later presses.
			if (inputAction.WasPressedThisFrame && list.Count > 0)
			{
				// The action runs before removal, so an action that changes this input's list
				// shifts which entry RemoveAt(0) drops.
				list[0].Invoke();
				list.RemoveAt(0);
			}
		}
	}
}
