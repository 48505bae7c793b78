/*
 * Shows dialogue lines through the avatar and speech bubble views and turns the next-line input
 * into skip requests. A press asks to skip the current line, and holding the input for
 * skipHoldDuration asks to skip the whole dialogue. Input is read only while a line is shown.
 * ShowLine and Hide play the open, next-line and close sounds and reset the hold progress.
 */
using System;
using MibeNo.Audio;
using MibeNo.Dialogues;
using UnityEngine;
using Assets.IUnified;

public class DialogueUI : MonoBehaviour
{
    [SerializeField]
    private DialogueAvatarController avatarUI;
    [SerializeField]
    private SpeechBubbleUI speechBubble;
    [SerializeField]
    private SoundEffect openSound;
    [SerializeField]
    private SoundEffect closeSound;
    [SerializeField]
    private SoundEffect nextLineSound;

    [SerializeField]
    private float skipHoldDuration = 0.5f;

    private bool shown;
    private ICharacter currentCharacter;

    /// <summary>
    /// These are delegate properties, not events, so any outside assignment replaces every existing
    /// subscriber.
    /// </summary>
    public Action OnSkipLineRequested { get; set; }
    public Action OnSkipDialogueRequested { get; set; }

    public event Action OnShow;
    public event Action OnHide;

    public bool Shown => shown;

    private InputsDispatcher InputsDispatcher => Singleton<GameplayManager>.GetInstance().InputsDispatcher;

    private float skipHoldStartTime;
    private bool skipHeld;

    private void Awake()
    {
        shown = false;
        speechBubble.gameObject.SetActive(false);
    }

    private void Start()
    {
        speechBubble.SetInputAction(Singleton<InputManager>.GetInstance().ActionsHandler.UI_NextDialogueLine);
    }

    private void Update()
    {
        if (!shown) return;

        // Both reads go through the inputs dispatcher with this object as the context, and the
        // held state counts only while that context is active.
        bool inputWasPressedThisFrame = InputsDispatcher.PullInputWasPressedThisFrame(InputsDispatcher, Singleton<InputManager>.GetInstance().ActionsHandler.UI_NextDialogueLine, true);
        bool inputIsPressed = InputsDispatcher.CheckContextActive(InputsDispatcher) && Singleton<InputManager>.GetInstance().ActionsHandler.UI_NextDialogueLine.IsPressed;

        // A press both requests a line skip (unless the game is paused) and starts the hold timer,
        // so every dialogue skip starts with a line skip.
        if (inputWasPressedThisFrame)
        {
            UI_Select_Performed();
        }

        if (inputWasPressedThisFrame)
        {
            skipHoldStartTime = Time.unscaledTime;
            skipHeld = true;
        }

        if (!inputIsPressed)
        {
            skipHeld = false;
        }

        UpdateSkipProgressVisuals();

        // Progress reaches 1 once the input has been held for skipHoldDuration of unscaled time.
        // Clearing skipHeld makes the request fire once per hold.
        if (GetSkipProgress() >= 1f)
        {
            skipHeld = false;
            OnSkipDialogueRequested?.Invoke();
        }
    }

    public void ShowLine(DialogueLine dialogueLine, bool useCasualAvatars)
    {
        var newCharacter = dialogueLine.Character;
        // The avatar is shown again only when the speaker changes; Hide forces this by clearing
        // currentCharacter.
        if (newCharacter != currentCharacter)
        {
            avatarUI.Show(newCharacter, useCasualAvatars);
        }
        currentCharacter = newCharacter;

        var name = dialogueLine.Character.GetLocalizedName();
        string nameLocalized = name.IsEmpty ? "[missing name]" : name.GetLocalizedString();

        var text = dialogueLine.LocalizedText;
        string textLocalized = text.IsEmpty ? "[missing dialogue]" : text.GetLocalizedString();

        speechBubble.PlayText(textLocalized, nameLocalized);
        // The first line after a hide plays the open sound and resets the skip bar. Later lines
        // play the next-line sound instead.
        if (!shown)
        {
            openSound.Play();
            skipHeld = false;
            UpdateSkipProgressVisuals();
        }
        else
        {
            nextLineSound.Play();
        }

        shown = true;
        OnShow?.Invoke();
    }

    public void Hide()
    {
        if (!shown) return;

        shown = false;
        currentCharacter = null;

        closeSound.Play();
        avatarUI.Hide();
        speechBubble.Hide();
        skipHeld = false;
        UpdateSkipProgressVisuals();

        OnHide?.Invoke();
    }

    public bool IsPlaying()
    {
        return speechBubble.IsPlaying();
    }

    public void FastForwardCurrentLine()
    {
        speechBubble.FastForward();
    }

    private void UI_Select_Performed()
    {
        if (!Singleton<GameplayManager>.GetInstance().Paused)
        {
            OnSkipLineRequested?.Invoke();
        }
    }

    public void Init()
    {
        speechBubble.gameObject.SetActive(true);
        speechBubble.HideInstant();
    }

    private void UpdateSkipProgressVisuals()
    {
        if (skipHeld)
        {
            speechBubble.ShowSkipProgress(GetDisplayedSkipProgress());
        }
        else
        {
            speechBubble.ShowSkipProgress(0f);
        }
    }

    private float GetDisplayedSkipProgress()
    {
        // The displayed fill ignores the first 20% of the hold. Progress 0.2 shows 0 and progress
        // 0.6 shows 0.5, so a short tap leaves the bar empty.
        return Mathf.InverseLerp(0.2f, 1f, GetSkipProgress());
    }

    private float GetSkipProgress()
    {
        if (!skipHeld)
        {
            return 0f;
        }

        // Example: with skipHoldDuration 0.5, a hold of 0.25 seconds gives 0.5. InverseLerp clamps
        // the result to 1 once the duration has passed.
        return Mathf.InverseLerp(skipHoldStartTime, skipHoldStartTime + skipHoldDuration, Time.unscaledTime);
    }

    [Serializable]
    private class ICharacterCtr : IUnifiedContainer<ICharacter>
    {
    }
}
