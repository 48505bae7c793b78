/*
 * Debug screen that lists the tracker's level stat properties by reflection every frame while its
 * content is active. The tracker is looked up in Show, so Update relies on Show having run first.
 */
using System.Reflection;
using TMPro;
using UnityEngine;

public class GameplayEventsDebug : MonoBehaviour, DebugUIManager.IScreen
{
    [SerializeField] private GameObject content;
    [SerializeField] private TextMeshProUGUI text;

    GameplayEventsTracker gameplayEventsTracker;

    private void Start()
    {
        content.gameObject.SetActive(false);

        Singleton<DebugUIManager>.Instance.RegisterScreen(this);
    }

    private void Update()
    {
        // Returning early while hidden keeps the reflection pass and string building from running
        // when the screen is closed.
        if (!content.gameObject.activeInHierarchy) return;

        DebugTextBuilder debugText = new DebugTextBuilder();
        debugText.AppendLine($"Stats", 0);

        debugText.IncreaseIndent();

        foreach (PropertyInfo stat in gameplayEventsTracker.LevelStats.GetAllStatProperties())
        {
            string statValue = stat.GetValue(gameplayEventsTracker.LevelStats).ToString();
            debugText.AppendLine($"{stat.Name}: {statValue}", 0);
        }

        text.text = debugText.Build();
    }

    public bool CanShow()
    {
        return Singleton<GameplayManager>.Instance != null;
    }

    public void Hide()
    {
        content.gameObject.SetActive(false);
    }

    public void Show()
    {
        content.gameObject.SetActive(true);

        // The tracker is looked up again on every Show, so each opening uses the tracker present
        // at that time.
        gameplayEventsTracker = FindObjectOfType<GameplayEventsTracker>();
    }
}
