/*
 * Types a line into the speech bubble at displaySpeed characters per second, starting after
 * playDelay, and starts gibberish audio for the same start time. The name label is animated when
 * the speaker changes. FastForward completes the text and clears targetTextValue, which stops
 * typing; IsPlaying reports whether typing is still under way.
 */
using DG.Tweening;
using NaughtyAttributes;
using MibeNo.UI.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class SpeechBubbleUI : MonoBehaviour
{
    [SerializeField]
    private EntryAnimation entryAnimation;

    [SerializeField]
    private TextMeshProUGUI text;

    [SerializeField]
    private TextMeshProUGUI charName;

    [SerializeField]
    private float hintDisplayDelay = 5f;
    [SerializeField]
    private float displaySpeed = 40;
    [SerializeField]
    private float playDelay = 0.15f;

    [SerializeField]
    private DialogueGiberrishPlayer gibberishPlayer;

    [SerializeField]
    private RectTransform skipBarFill;

    [SerializeField]
    private AdaptiveInputActionIcon nextLineHintIcon;
    [SerializeField]
    private AdaptiveInputActionIcon skipHintIcon;

    private string targetTextValue;

    private int currentCharacterToDisplay;
    private float displayStartTime;

    private Tween nameChangeTween;

    private void Awake()
    {
        ShowSkipProgress(0f);
    }

    private void Update()
    {
        if (targetTextValue != null)
        {
            // Example: at displaySpeed 40, 0.1 seconds after the start gives 4, so 5 characters
            // show. Before the start time the count is negative and the text stays empty.
            currentCharacterToDisplay = Mathf.RoundToInt((Time.time - displayStartTime) * displaySpeed);
            int charOnScreen = Mathf.Min(currentCharacterToDisplay + 1, targetTextValue.Length);
            if (charOnScreen > 0)
                text.text = targetTextValue.Substring(0, charOnScreen);
        }
    }

    public void SetInputAction(InputActionsSystem.IButtonInputAction inputAction)
    {
        skipHintIcon.SetAction(inputAction);
        nextLineHintIcon.SetAction(inputAction);
    }

    public void PlayText(string text, string characterName)
    {
        targetTextValue = text;
        currentCharacterToDisplay = -1;
        // playDelay pushes the start into the future, so the bubble stays empty briefly. The same
        // start time is passed to the gibberish player.
        displayStartTime = Time.time + playDelay;
        this.text.text = "";
        if (nameChangeTween.IsActive())
        {
            // A running name change is completed first, so the label holds its final name before
            // the comparison below.
            nameChangeTween.Kill(true);
        }
        if (charName.text != characterName)
        {
            // Squashes the label vertically, swaps the name at zero height, pauses, then eases the
            // label back to full scale.
            var seq = DOTween.Sequence();
            seq.Append(charName.transform.DOScaleY(0, 0.05f));
            seq.AppendCallback(() => charName.text = characterName);
            seq.AppendInterval(0.05f);
            seq.Append(charName.transform.DOScaleY(1, 0.1f).SetEase(Ease.OutSine));
            seq.Play();
            nameChangeTween = seq;
        }
        entryAnimation.Show();
        gibberishPlayer.SetSpeed(displaySpeed);
        gibberishPlayer.PlayForText(text, displayStartTime);
    }

    public void Hide()
    {
        entryAnimation.Hide();
        gibberishPlayer.Stop();
    }

    public void HideInstant()
    {
        entryAnimation.HideInstant();
        gibberishPlayer.Stop();
    }

    public void ShowSkipProgress(float progress)
    {
        // Only the X scale changes, clamped to 0..1, so the fill grows horizontally.
        skipBarFill.transform.localScale = new Vector3(Mathf.Clamp01(progress), skipBarFill.transform.localScale.y, skipBarFill.transform.localScale.z);
    }

    public bool IsPlaying()
    {
        return targetTextValue != null && text.text.Length < targetTextValue.Length;
    }

    public void FastForward()
    {
        text.text = targetTextValue;
        targetTextValue = null;
        gibberishPlayer.Stop();
    }

    [Button(enabledMode: EButtonEnableMode.Playmode)]
    public void Replay()
    {
        // Replay restarts the stored line at once, without playDelay, and leaves the name label as
        // it is.
        if (nameChangeTween.IsActive())
        {
            nameChangeTween.Kill();
        }

        currentCharacterToDisplay = -1;
        displayStartTime = Time.time;
        text.text = "";
        gibberishPlayer.SetSpeed(displaySpeed);
        gibberishPlayer.PlayForText(targetTextValue, displayStartTime);
    }
}
