/*
 * Shows an input hint that follows a world target, with the input icon and localized text, and
 * animates it in and out. Layouts are rebuilt whenever the content or the icon changes.
 */
using System;
using MibeNo.UI.Animations;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class GameplayInputHint : MonoBehaviour
{
	[SerializeField]
	private AdaptiveInputActionIcon inputIcon;

	[SerializeField]
	private TMPro.TextMeshProUGUI hintText;

	[SerializeField]
	private UITrackGameObject trackGameObject;

	[SerializeField]
	private LayoutGroup[] innerLayoutGroups;

	[SerializeField]
	private LayoutGroup layoutGroup;

	[SerializeField]
	private EntryAnimation entryAnimation;

	private void Start()
	{
		// Rebuilds once at start and again each time the icon changes, because the icon's size
		// affects the layout.
		UpdateLayouts();
		inputIcon.OnChanged += delegate
		{
			UpdateLayouts();
		};
	}

	public void ShowAnimated()
	{
		// Hiding first makes Show always play from the hidden state, even if the hint is already
		// visible.
		entryAnimation.HideInstant();
		entryAnimation.Show();
	}

	public void HideAnimated(Action onFinished = null)
	{
		entryAnimation.Hide(onFinished);
	}

	public void SetHint(InputActionsSystem.IInputAction inputAction, LocalizedString localizedHintText, Transform worldTarget, Vector3 worldOffset)
	{
		inputIcon.SetAction(inputAction);
		((Component)hintText).GetComponent<LocalizeStringEvent>().StringReference = localizedHintText;
		trackGameObject.SetTarget(worldTarget);
		trackGameObject.SetWorldOffset(worldOffset);
		UpdateLayouts();
	}

	private void UpdateLayouts()
	{
		// Inner groups are rebuilt immediately, so that the outer group, which is only marked for
		// rebuild, measures their new sizes.
		foreach (LayoutGroup innerLayoutGroup in innerLayoutGroups)
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate(((Component)innerLayoutGroup).GetComponent<RectTransform>());
		}
		LayoutRebuilder.MarkLayoutForRebuild(((Component)layoutGroup).GetComponent<RectTransform>());
	}
}
