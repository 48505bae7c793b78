/*
 * Turns pointer enter, exit, down and up callbacks into IButton state changes and click
 * notifications. Enable and Disable add and remove its four handlers, and the enabled flag stops
 * repeated calls from subscribing twice or removing twice. By default a click fires on pointer up
 * inside the button; with registerClickOnPointerDown it fires on pointer down instead. A
 * non-interactable button is always shown Regular and is never clicked from here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class SingleButtonNavigation
{
	private readonly MibeNo.PointerEvents pointerEvents;

	private readonly IButton button;

	private readonly bool registerClickOnPointerDown;

	private bool enabled;

	public SingleButtonNavigation(MibeNo.PointerEvents pointerEvents, IButton button, bool registerClickOnPointerDown = false)
	{
		this.pointerEvents = pointerEvents;
		this.button = button;
		this.registerClickOnPointerDown = registerClickOnPointerDown;
	}

	public void Enable()
	{
		if (!enabled)
		{
			enabled = true;
			MibeNo.PointerEvents pointerEvents = this.pointerEvents;
			pointerEvents.OnEnter = (Action<PointerEventData>)Delegate.Combine(pointerEvents.OnEnter, new Action<PointerEventData>(OnPointerEnter));
			MibeNo.PointerEvents pointerEvents2 = this.pointerEvents;
			pointerEvents2.OnExit = (Action<PointerEventData>)Delegate.Combine(pointerEvents2.OnExit, new Action<PointerEventData>(OnPointerExit));
			MibeNo.PointerEvents pointerEvents3 = this.pointerEvents;
			pointerEvents3.OnDown = (Action<PointerEventData>)Delegate.Combine(pointerEvents3.OnDown, new Action<PointerEventData>(OnPointerDown));
			MibeNo.PointerEvents pointerEvents4 = this.pointerEvents;
			pointerEvents4.OnUp = (Action<PointerEventData>)Delegate.Combine(pointerEvents4.OnUp, new Action<PointerEventData>(OnPointerUp));
		}
	}

	public void Disable()
	{
		if (enabled)
		{
			enabled = false;
			MibeNo.PointerEvents pointerEvents = this.pointerEvents;
			// Method-group delegates over the same instance method compare equal, so these
			// removals match what Enable added.
			pointerEvents.OnEnter = (Action<PointerEventData>)Delegate.Remove(pointerEvents.OnEnter, new Action<PointerEventData>(OnPointerEnter));
			MibeNo.PointerEvents pointerEvents2 = this.pointerEvents;
			pointerEvents2.OnExit = (Action<PointerEventData>)Delegate.Remove(pointerEvents2.OnExit, new Action<PointerEventData>(OnPointerExit));
			MibeNo.PointerEvents pointerEvents3 = this.pointerEvents;
			pointerEvents3.OnDown = (Action<PointerEventData>)Delegate.Remove(pointerEvents3.OnDown, new Action<PointerEventData>(OnPointerDown));
			MibeNo.PointerEvents pointerEvents4 = this.pointerEvents;
			pointerEvents4.OnUp = (Action<PointerEventData>)Delegate.Remove(pointerEvents4.OnUp, new Action<PointerEventData>(OnPointerUp));
		}
	}

	private void OnPointerEnter(PointerEventData eventData)
	{
		if (!button.Interactable)
		{
			button.ShowState(IButton.State.Regular);
		}
		else if (pointerEvents.PointerDown)
		{
			button.ShowState(IButton.State.Pressed);
		}
		else
		{
			button.ShowState(IButton.State.Hovered);
		}
	}

	private void OnPointerExit(PointerEventData eventData)
	{
		_ = button.Interactable;
		// Exit always returns the button to Regular, whether or not it is interactable.
		button.ShowState(IButton.State.Regular);
	}

	private void OnPointerDown(PointerEventData eventData)
	{
		if (!button.Interactable)
		{
			button.ShowState(IButton.State.Regular);
			return;
		}
		if (registerClickOnPointerDown)
		{
			// The click fires on press, and the Hovered state comes back on release inside, in
			// OnPointerUp.
			button.ShowState(IButton.State.Regular);
			button.NotifyClicked();
			return;
		}
		// A press that begins outside the button changes nothing.
		if (pointerEvents.PointerInside)
		{
			button.ShowState(IButton.State.Pressed);
		}
	}

	private void OnPointerUp(PointerEventData eventData)
	{
		if (!button.Interactable)
		{
			button.ShowState(IButton.State.Regular);
		}
		else if (registerClickOnPointerDown)
		{
			// The click already fired on pointer down, so release only restores Hovered when the
			// pointer is inside.
			if (pointerEvents.PointerInside)
			{
				button.ShowState(IButton.State.Hovered);
			}
		}
		else if (pointerEvents.PointerInside)
		{
			// In the default mode, releasing inside clicks and shows Selected. Releasing outside
			// leaves the state that exit set.
			button.ShowState(IButton.State.Selected);
			button.NotifyClicked();
		}
	}
}
