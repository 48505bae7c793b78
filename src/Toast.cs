/*
 * Shows a message on screen through an entry animation. The raw message is kept so it can be
 * passed through the text input processor again whenever the input scheme changes, and the shown
 * text is always the processed form of the last message given.
 */
using UnityEngine;
using TMPro;
using MibeNo.UI.Animations;


public class Toast : MonoBehaviour
{
    [SerializeField] private EntryAnimation entryAnimation;
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private TextInputActionsProcessor textInputActionsProcessor;

    /// <summary>
    /// Kept unprocessed because the processed text depends on the active input scheme and must be
    /// rebuilt when it changes.
    /// </summary>
    private string unprocessedText;


    private void Start()
    {
        // Subscribed on the shared InputManager instance, so OnDestroy must unsubscribe to avoid
        // calls into a destroyed toast.
        Singleton<InputManager>.GetInstance().OnSchemeChanged += InputManager_OnSchemeChanged;
    }

    private void OnDestroy()
    {
        Singleton<InputManager>.GetInstance().OnSchemeChanged -= InputManager_OnSchemeChanged;
    }

    private void InputManager_OnSchemeChanged(InputManager.SchemeChangeData data)
    {
        text.text = textInputActionsProcessor.Process(unprocessedText);
    }


    public void Show(string message)
    {
        // Starts the entry animation before the text is set; both happen in the same call.
        Show();

        unprocessedText = message;
        text.text = textInputActionsProcessor.Process(unprocessedText);
    }

    public void Show()
    {
        entryAnimation.Show();
    }

    public void SetText(string text)
    {
        unprocessedText = text;
        this.text.text = textInputActionsProcessor.Process(unprocessedText);
    }

    public void Hide()
    {
        entryAnimation.Hide();
    }

    public void HideInstant()
    {
        entryAnimation.HideInstant();
    }
}
