using System;
using System.Collections;
using MibeNo.Dialogues;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using MibeNo.MovementSystems;

/// <summary>
/// Runs one dialogue at a time, blocking player actions through an inactivity source until the
/// dialogue ends or is cancelled.
/// </summary>
public class DialogueManager : MonoBehaviour
{
    [SerializeField]
    private DialogueTriggerEvent dialogueTriggerEvent;

    private Coroutine dialogueCoroutine;

    /// <summary>
    /// Removes the running dialogue's skip handlers and runs its onFinished: at the dialogue's end,
    /// or when the next one stops its coroutine first.
    /// </summary>
    private Action finishDialogue;

    private Player player => Singleton<GameplayManager>.GetInstance().Player;

    private CharacterActionsController.InactivitySource playerInactivitySource = new("Dialogue manager");

    private IDialogueUI DialogueUI { get; set; }

    private void Awake()
    {
        dialogueTriggerEvent.OnEventRaised += OnDialogueTriggered;
    }

    private void OnDestroy()
    {
        dialogueTriggerEvent.OnEventRaised -= OnDialogueTriggered;
        player.ActionsController.UnregisterInactivitySource(playerInactivitySource);
    }

    private void OnDialogueTriggered(Dialogue dialogue)
    {
        ShowDialogue(dialogue);
    }

    public void SetDialogueUI(IDialogueUI dialogueUI)
    {
        DialogueUI = dialogueUI;
    }

    public void ShowDialogue(Dialogue dialogue, Action onFinished = null)
    {
        // With dialogues disabled the callback still runs, so callers waiting on completion are
        // never left hanging.
        if (!GlobalSettings.DialoguesEnabled)
        {
            onFinished?.Invoke();
            return;
        }

        // Starting a new dialogue stops the old coroutine, then finishes the old dialogue as its
        // end would: its skip handlers are removed and its onFinished runs. A dialogue that this
        // onFinished starts, as a level flow's next segment does, is stopped and finished in turn.
        while (dialogueCoroutine != null)
        {
            StopCoroutine(dialogueCoroutine);
            dialogueCoroutine = null;
            finishDialogue();
        }
        player.ActionsController.RegisterInactivitySource(playerInactivitySource);
        // Unregistering is chained onto the caller's callback, so player actions come back only
        // when the dialogue finishes, at its end or when the next one starts.
        onFinished += () => player.ActionsController.UnregisterInactivitySource(playerInactivitySource);
        dialogueCoroutine = StartCoroutine(ShowDialogueCoro(dialogue, onFinished));
    }

    public void CancelDialogue()
    {
        if (dialogueCoroutine != null)
        {
            StopCoroutine(dialogueCoroutine);
            dialogueCoroutine = null;
        }
        // Hides the UI even when no dialogue is running.
        DialogueUI.Hide();
        player.ActionsController.UnregisterInactivitySource(playerInactivitySource);
    }

    private IEnumerator ShowDialogueCoro(Dialogue dialogue, Action onFinished)
    {
        bool skipLine = false;
        bool skipDialogue = false;

        Action onSkipLine = () => skipLine = true;
        Action onSkipDialogue = () => skipDialogue = true;
        // Locals captured by the lambdas let the UI events set flags that the WaitUntil checks
        // below poll each frame.
        DialogueUI.OnSkipLineRequested += onSkipLine;
        DialogueUI.OnSkipDialogueRequested += onSkipDialogue;
        finishDialogue = () =>
        {
            DialogueUI.OnSkipLineRequested -= onSkipLine;
            DialogueUI.OnSkipDialogueRequested -= onSkipDialogue;
            onFinished?.Invoke();
        };

        foreach (var dialogueLine in dialogue.Lines)
        {
            skipLine = false;
            DialogueUI.Show(dialogueLine);
            yield return new WaitUntil(() => skipLine || skipDialogue);

            if (skipDialogue) break;
            // The first press while text is still typing only completes the line, and a second
            // press is needed to move on.
            if (DialogueUI.IsPlaying())
            {
                DialogueUI.FastForwardCurrentLine();
                skipLine = false;
                yield return new WaitUntil(() => skipLine || skipDialogue);
            }
            // Checked again because a hold-skip can arrive during the second wait.
            if (skipDialogue) break;
        }

        DialogueUI.Hide();
        dialogueCoroutine = null;

        // Handlers are removed before onFinished, so a dialogue started from the callback does not
        // receive this one's skip events.
        finishDialogue();
    }
}
