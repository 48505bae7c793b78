/*
 * Debug UI screen that starts hidden, registers itself with the debug UI manager, and wires two
 * buttons to clear or complete every achievement through the game manager. The manager toggles it
 * through Show and Hide, and while its content is active it rebuilds its text each frame.
 */
using Newtonsoft.Json.Bson;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AchievementsDebug : MonoBehaviour, DebugUIManager.IScreen
{
    [SerializeField] RectTransform content;
    [SerializeField] TextMeshProUGUI text;
    [SerializeField] Button clearAchievementsBtn;
    [SerializeField] Button completeAchievementsBtn;

    void Start()
    {
        content.gameObject.SetActive(false);
        Singleton<DebugUIManager>.GetInstance().RegisterScreen(this);

        clearAchievementsBtn.onClick.AddListener(() => {
            GameManager.Instance.Achievements.ClearAllAchievements();
        });

        completeAchievementsBtn.onClick.AddListener(() => {
            GameManager.Instance.Achievements.CompleteAllAchievements();
        });
    }

    void Update()
    {
        // activeInHierarchy is false if content or any parent is inactive, so a hidden screen
        // skips the rebuild.
        if (!content.gameObject.activeInHierarchy)
            return;

        var textBuilder = new DebugTextBuilder();

        textBuilder.AppendLine("Achievements");

        text.text = textBuilder.Build();
    }

    #region IScreen implementation

    public bool CanShow() => true;
    public void Show() => content.gameObject.SetActive(true);
    public void Hide() => content.gameObject.SetActive(false);

    #endregion
}
