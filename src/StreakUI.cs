/*
 * Shows a streak counter. ShowStreak writes the localized label with the count, lights squares and
 * shows the fade animation; ShowBroken stops any running fade, turns the text red and enlarged,
 * fades it out and clears the squares. The broken flag lets the next ShowStreak restore normal
 * scale.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using MibeNo.UI.Animations;


public class StreakUI : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI text;
	[SerializeField]
	private TextPulseToBeat textColorPulse;
	[SerializeField]
	private PulseScaleToBeat textScalePulse;
	[SerializeField]
	private EntryAnimation fadeAnimation;
	[SerializeField]
	private EntryAnimation entryAnimation;
	[SerializeField]
	private LocalizedString streakLString;
	[SerializeField]
	private Image[] squareFillImages;


	private Tween fadeTween;
	private bool broken;


	public void ShowBroken()
	{
		// Kill any running fade so the new one alone drives the text alpha.
		if(fadeTween.IsActive())
			fadeTween.Kill();

		textColorPulse.Active = false;

		textScalePulse.RegisterDeactivator(this, false);
		text.transform.localScale = Vector3.one * 1.15f;
		text.color = Color.red;

		fadeTween = text.DOFade(0f, 0.5f);

		fadeAnimation.Hide();

		SetSquaresFill(0);

		broken = true;
	}


	public void ShowStreak(int streak)
	{
		if (fadeTween.IsActive())
			fadeTween.Kill();

		textColorPulse.Active = true;
		textScalePulse.UnregisterDeactivator(this);

		// Only ShowBroken enlarges the text, so scale is reset only after it.
		if(broken)
			text.transform.localScale = Vector3.one;

		textColorPulse.UpdateVisuals();
		text.text = string.Format("{0} x{1}", streakLString.GetLocalizedString(), streak);
		SetSquaresFill(streak);

		fadeAnimation.Show();

		broken = false;
	}


	private void SetSquaresFill(int fill)
	{
		// Each streak point lights two squares, capped at the array length; for example, streak 3
		// with 5 images gives min(6, 5) = 5, so all are lit.
		int low = Mathf.Min(fill * 2, squareFillImages.Length);
		for (int i = 0; i < squareFillImages.Length; i++)
		{
			squareFillImages[i].enabled = i < low;
		}
	}


	public void HideInstant()
	{
		fadeAnimation.HideInstant();
		entryAnimation.HideInstant();
	}


	public void Hide()
	{
		entryAnimation.Hide();
	}


	public void Show()
	{
		fadeAnimation.HideInstant();
		entryAnimation.Show();
	}
}
