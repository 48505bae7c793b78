/*
 * Shows an input hint made of an action icon and a text label, whose text is set directly through
 * SetContent or SetText or supplied by a localized string. SetActive dims an inactive hint to 35%
 * opacity instead of hiding it.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class InputHint : MonoBehaviour
{
	public event Action OnChanged;

	[SerializeField] private TMPro.TextMeshProUGUI text;
	[SerializeField] private LocalizeStringEvent localizeStringEvent;
	[SerializeField] private AdaptiveInputActionIcon inputIcon;
	[SerializeField] private ContentSizeFitter contentSizeFitter;
	[SerializeField] private HorizontalLayoutGroup layout;
	[SerializeField] private CanvasGroup canvasGroup;

	private void Awake()
	{
		// Raises OnChanged on each localized text update, without passing the new string to
		// listeners.
		localizeStringEvent.OnUpdateString.AddListener((_) => { OnChanged?.Invoke(); });
	}

	public void SetContent(InputActionsSystem.IInputAction inputAction, string hintText)
	{
		inputIcon.SetAction(inputAction);
		text.text = hintText;
	}

	public void SetText(string hintText)
	{
		text.text = hintText;
	}

	public void SetLocalizedString(LocalizedString localizedString)
	{
		localizeStringEvent.StringReference = localizedString;
	}

	public void Rebuild()
	{
		// Rebuilds both rects immediately, layout group first, instead of waiting for the next
		// canvas update.
		LayoutRebuilder.ForceRebuildLayoutImmediate(layout.transform as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate(contentSizeFitter.transform as RectTransform);
	}

	public void SetActive(bool active)
	{
		canvasGroup.alpha = active ? 1f : 0.35f;
	}
}
