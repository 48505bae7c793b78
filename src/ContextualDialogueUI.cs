/*
 * Adapts the dialogue view to the dialogue interface. Showing and hiding go through the gameplay
 * UI controller, which also switches the music and the status UI. Playback queries, fast-forward
 * and skip events go straight to the dialogue view.
 */
using UnityEngine;

public class ContextualDialogueUI : IDialogueUI
{
    private DialogueUI dialogueUI;
    private GameplayUIController gameplayUIController;

    public event System.Action OnSkipLineRequested;
    public event System.Action OnSkipDialogueRequested;

    public ContextualDialogueUI(DialogueUI dialogueUI, GameplayUIController gameplayUIController)
    {
        this.dialogueUI = dialogueUI;
        this.gameplayUIController = gameplayUIController;
        // Relays the view's skip requests through this object's own events, so listeners subscribe
        // here instead of on the view.
        dialogueUI.OnSkipLineRequested += () => OnSkipLineRequested?.Invoke();
        dialogueUI.OnSkipDialogueRequested += () => OnSkipDialogueRequested?.Invoke();
    }

    public void Show(MibeNo.Dialogues.DialogueLine dialogueLine)
    {
        gameplayUIController.ShowDialogueLine(dialogueLine);
    }

    public void Hide()
    {
        gameplayUIController.HideDialogue();
    }

    public bool IsPlaying()
    {
        return dialogueUI.IsPlaying();
    }

    public void FastForwardCurrentLine()
    {
        dialogueUI.FastForwardCurrentLine();
    }
}
