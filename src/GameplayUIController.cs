/*
 * Coordinates the gameplay HUD around dialogue. While a line is shown, the music mixer moves to
 * its dialogue snapshot and the status UI and current toast are hidden; hiding the dialogue
 * restores them. The status UI appears only while it is required and no dialogue is shown. Restart
 * closes the toast, hides the dialogue and drops the requirement.
 */
using DG.Tweening;
using MibeNo.UI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

public class GameplayUIController : MonoBehaviour
{
    [SerializeField]
    private DialogueUI dialogueUI;
    [SerializeField]
    private LowerUI lowerUI;
    [SerializeField]
    private ToastController toastController;
    [SerializeField]
    private GameplayKeychainsUI keychainsUI;
    [SerializeField]
    private StreakUI streakUI;
    [SerializeField]
    private EdgePulse edgePulse;

    [SerializeField]
    private AudioMixer musicMixer;

    private Toast currentToast;

    /// <summary>
    /// Remembered so that HideDialogue can bring the status UI back.
    /// </summary>
    private bool statusUIRequired;

    private void OnDestroy()
    {
        musicMixer.FindSnapshot("Default").TransitionTo(0.5f);
    }

    public void RequireStatusUI(bool showKeychains, bool showComboStreak)
    {
        statusUIRequired = true;
        // While a dialogue is shown, the lower UI and edge pulse wait for HideDialogue; keychains
        // and streak are shown regardless.
        if (!dialogueUI.Shown)
        {
            ShowStatusUI();
        }
        if (showKeychains)
            keychainsUI.Show();
        if (showComboStreak)
            streakUI.Show();
    }
    public void UnrequireStatusUI()
    {
        statusUIRequired = false;
        HideStatusUI();
        keychainsUI.Hide();
        streakUI.Hide();
    }

    public void ShowDialogueLine(MibeNo.Dialogues.DialogueLine dialogueLine)
    {
        bool useCasualAvatars = Singleton<GameplayManager>.GetInstance().LevelsPlayer.CurrentLevel is CasualLevel;
        musicMixer.FindSnapshot("Dialogue").TransitionTo(0.5f);
        dialogueUI.ShowLine(dialogueLine, useCasualAvatars);
        HideStatusUI();
        // Runs after ShowLine has set Shown, so the current toast is hidden.
        UpdateCurrentToastVisibility();
    }

    public void HideDialogue()
    {
        musicMixer.FindSnapshot("Default").TransitionTo(1f);
        dialogueUI.Hide();
        if (statusUIRequired)
        {
            ShowStatusUI();
        }
        // Runs after Hide has cleared Shown, so the current toast is shown again.
        UpdateCurrentToastVisibility();
    }

    public Toast ShowToast(string message)
    {
        currentToast = toastController.Show(message);
        return currentToast;
    }

    public void CloseCurrentToast()
    {
        // Does nothing when there is no toast. Clearing the field also stops later visibility
        // updates for the closed toast.
        if (currentToast == null) return;
        toastController.CloseToast(currentToast);
        currentToast = null;
    }

    private void UpdateCurrentToastVisibility()
    {
        if (currentToast == null) return;
        if (dialogueUI.Shown)
        {
            currentToast.Hide();
        }
        else
        {
            currentToast.Show();
        }
    }

    private void ShowStatusUI()
    {
        lowerUI.Show(true);
        edgePulse.Show();
    }

    private void HideStatusUI()
    {
        lowerUI.Hide();
        edgePulse.Hide();
    }

    public void Restart()
    {
        CloseCurrentToast();
        HideDialogue();
        UnrequireStatusUI();
    }
}
