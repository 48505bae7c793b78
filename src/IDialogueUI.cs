/*
 * Shows or hides dialogue lines, reports playback, fast-forwards a line, and raises skip-line and
 * skip-dialogue requests.
 */
using System;
using MibeNo.Dialogues;

public interface IDialogueUI
{
    public event Action OnSkipLineRequested;
    public event Action OnSkipDialogueRequested;

    void Show(DialogueLine dialogueLine);
    void Hide();
    bool IsPlaying();
    void FastForwardCurrentLine();
}
