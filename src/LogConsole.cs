/*
 * Debug screen that mirrors Unity log messages into a text field, newest first, and registers with
 * DebugUIManager so it can be shown and hidden.
 */
using TMPro;
using UnityEngine;

public class LogConsole : MonoBehaviour, DebugUIManager.IScreen
{
    [SerializeField] private RectTransform content;
    [SerializeField] private TextMeshProUGUI text;

    private void Start()
    {
        // Messages logged before Start runs are not captured.
        Application.logMessageReceived += Application_logMessageReceived;
        content.gameObject.SetActive(false);
        text.text = "";
        Singleton<DebugUIManager>.GetInstance().RegisterScreen(this, null);
    }

    private void OnDestroy()
    {
        Application.logMessageReceived -= Application_logMessageReceived;
    }

    private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
    {
        // Only the first 2000 characters of the earlier text are kept before the new message is
        // prepended, so the oldest lines drop off the end; the stack trace and log type are
        // ignored.
        text.text = condition + "\n" + text.text.Substring(0, Mathf.Min(text.text.Length, 2000));
    }

    public bool CanShow()
    {
        return true;
    }

    public void Show()
    {
        content.gameObject.SetActive(true);
    }

    public void Hide()
    {
        content.gameObject.SetActive(false);
    }
}
