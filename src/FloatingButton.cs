/*
 * A UI button that implements IButton. Pointer events reach it through a SingleButtonNavigation
 * created in Awake, which calls ShowState and NotifyClicked. ShowState swaps the image's override
 * sprite, drives the hover visuals and plays the hover sound when the button enters Hovered.
 * NotifyClicked plays the click sound and raises both the C# callback and the Unity callback, but
 * only while Interactable is true. Interactable combines the active flag, the hierarchy's active
 * state and InteractableSelf, plus every parent CanvasGroup when respectCanvasGroup is on.
 */
using System;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class FloatingButton : UIBehaviour, IButton
{
	[SerializeField]
	private Image image;

	[SerializeField]
	private MibeNo.PointerEvents pointerEvents;

	[SerializeField]
	private MibeNo.UI.ButtonHover buttonHover;

	[SerializeField]
	private Sprite hoverSprite;

	[SerializeField]
	private MibeNo.Audio.SoundEffect hoverSound;

	[SerializeField]
	private MibeNo.Audio.SoundEffect clickSound;

	[SerializeField]
	[Space]
	public bool respectCanvasGroup = true;

	[SerializeField]
	private CanvasGroup canvasGroup;

	[SerializeField]
	private AdaptiveInputActionIcon inputIcon;

	[SerializeField]
	private bool registerClickOnPointerDown;

	[SerializeField]
	private UnityEvent onClickedUEvent;

	/// <summary>
	/// Parent canvas groups are gathered once in Awake, inactive ones included, so groups added
	/// later are not checked.
	/// </summary>
	private CanvasGroup[] canvasGroups;

	private SingleButtonNavigation singleButtonNavigation;

	/// <summary>
	/// This stays null until the first ShowState call, which means the first Hovered state plays
	/// the hover sound.
	/// </summary>
	private IButton.State? currentState;

	private bool active = true;

	public bool InteractableSelf { get; set; } = true;


	public Action OnClicked { get; set; }

	public bool Interactable
	{
		get
		{
			if (active && base.gameObject.activeInHierarchy && InteractableSelf)
			{
				if (respectCanvasGroup)
				{
					if (canvasGroups.Length != 0)
					{
						// Every group must be interactable, so a single blocking group makes the
						// button non-interactable.
						return canvasGroups.All((CanvasGroup x) => x.interactable);
					}
					return true;
				}
				return true;
			}
			return false;
		}
	}

	public MibeNo.PointerEvents PointerEvents => pointerEvents;

	protected override void Awake()
	{
		// GetComponentsInParent also returns CanvasGroup components on this object itself.
		canvasGroups = GetComponentsInParent<CanvasGroup>(includeInactive: true);
		singleButtonNavigation = new SingleButtonNavigation(PointerEvents, this, registerClickOnPointerDown);
		singleButtonNavigation.Enable();
	}

	public void SetActive(bool active)
	{
		SetActive(active, 0.35f);
	}

	/// <summary>
	/// Example: SetActive(false) uses alpha 0.35 and turns off the assigned group's interactable
	/// flag. Interactable sees that change if the group is one of the collected parents.
	/// </summary>
	public void SetActive(bool active, float inactiveAlpha)
	{
		this.active = active;
		canvasGroup.alpha = (active ? 1f : inactiveAlpha);
		canvasGroup.interactable = active;
	}

	/// <summary>
	/// Unhooks the pointer handlers attached in Awake; nothing in this class hooks them up again.
	/// </summary>
	public void NotifyExternalNaviagtionTakeOver()
	{
		singleButtonNavigation.Disable();
	}

	public void NotifyClicked()
	{
		if (Interactable)
		{
			if (clickSound != null)
			{
				clickSound.Play();
			}
			OnClicked?.Invoke();
			onClickedUEvent?.Invoke();
		}
	}

	public void ShowState(IButton.State state)
	{
		IButton.State? previousState = currentState;
		currentState = state;
		switch (state)
		{
		case IButton.State.Regular:
			buttonHover.ShowRegular();
			image.overrideSprite = null;
			break;
		case IButton.State.Hovered:
			buttonHover.ShowHovered();
			image.overrideSprite = hoverSprite;
			// The sound plays only on entering Hovered, so repeated Hovered calls stay silent.
			if (hoverSound != null && previousState != IButton.State.Hovered)
			{
				hoverSound.Play();
			}
			break;
		case IButton.State.NotHovered:
			buttonHover.ShowRegular();
			image.overrideSprite = null;
			break;
		case IButton.State.Pressed:
			buttonHover.ShowPressed();
			image.overrideSprite = hoverSprite;
			break;
		case IButton.State.Selected:
			buttonHover.ShowRegular();
			image.overrideSprite = hoverSprite;
			break;
		case IButton.State.NotSelected:
			buttonHover.ShowRegular();
			image.overrideSprite = null;
			break;
		}
	}

	public void SetInputIcon(InputActionsSystem.IInputAction action)
	{
		inputIcon.SetAction(action);
	}

	public void SetTheme(Sprite regularSprite, Sprite hoverSprite, float pixelsPerUnit)
	{
		image.sprite = regularSprite;
		this.hoverSprite = hoverSprite;
		// This divides by the image's pixelsPerUnit, which is read after the new sprite is
		// assigned. For example, 200 over 100 gives a multiplier of 2.
		image.pixelsPerUnitMultiplier = pixelsPerUnit / image.pixelsPerUnit;
	}
}
