/*
 * Shows the challenge-failed panel with a sound and passes its localized description through
 * TextInputActionsProcessor. The text is reprocessed both when the localization event updates the
 * string and when InputManager reports a scheme change, so it follows both the language and the
 * active input scheme.
 */
using MibeNo.Audio;
using MibeNo.UI.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;

public class GameplayChallengeFailedUI : MonoBehaviour
{
    [SerializeField] private EntryAnimation entryAnimation;
    [SerializeField] private SoundEffect failSound;
    [SerializeField] private TextInputActionsProcessor textInputActionsProcessor;

    [SerializeField] private TextMeshProUGUI descriptionTextGui;

    private void Awake()
    {
        descriptionTextGui.GetComponent<LocalizeStringEvent>().OnUpdateString.AddListener((string updatedString) =>
        {
            descriptionTextGui.text = textInputActionsProcessor.Process(updatedString);
        });
    }

    private void InputManager_OnSchemeChanged(InputManager.SchemeChangeData data)
    {
        // Fetches the localized string again instead of reusing the displayed text, which has
        // already been processed.
        descriptionTextGui.text = textInputActionsProcessor.Process(descriptionTextGui.GetComponent<LocalizeStringEvent>().StringReference.GetLocalizedString());
    }

    private void Start()
    {
        entryAnimation.HideInstant();

        Singleton<InputManager>.GetInstance().OnSchemeChanged += InputManager_OnSchemeChanged;
    }

    private void OnDestroy()
    {
        Singleton<InputManager>.GetInstance().OnSchemeChanged -= InputManager_OnSchemeChanged;
    }

    public void Show()
    {
        failSound?.Play();
        entryAnimation.Show();
    }

    public void Hide()
    {
        entryAnimation.Hide();
    }
}
