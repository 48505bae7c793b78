/*
 * Debug screen that shows a cached object count, together with a static helper that builds
 * slash-separated hierarchy paths for GameObjects.
 */
using TMPro;
using UnityEngine;

public class PerformanceDebug : MonoBehaviour, DebugUIManager.IScreen
{
    [SerializeField] private GameObject content;
    [SerializeField] private TextMeshProUGUI text;

    private int cachedObjectsCount = 0;

    public static class HierarchyPathUtility
    {
        public static string GetHierarchyPath(GameObject obj)
        {
            if (obj == null) return string.Empty;
            return GetHierarchyPath(obj.transform);
        }
        public static string GetHierarchyPath(Transform transform)
        {
            if (transform == null) return string.Empty;
            // Walks up to the root and puts each parent's name in front. A Leaf under Child under
            // Root gives "Root/Child/Leaf", and a null input gives an empty string.
            string path = transform.name;
            while (transform.parent != null)
            {
                transform = transform.parent;
                path = transform.name + "/" + path;
            }
            return path;
        }
    }


    private void Start()
    {
        Hide();
        // The null-conditional calls skip registering and unregistering when no DebugUIManager
        // exists.
        Singleton<DebugUIManager>.Instance?.RegisterScreen(this, DebugUIManager.AnalyticDebugGroup);
    }

    private void OnDestroy()
    {
        Singleton<DebugUIManager>.Instance?.UnregisterScreen(this);
    }

    private void Update()
    {
        if (!content.gameObject.activeInHierarchy) return;

        DebugTextBuilder debugText = new DebugTextBuilder();
        debugText.AppendLine($"GameObjects count: {cachedObjectsCount}", 0);
        text.text = debugText.Build();
    }

    public bool CanShow()
    {
        return FindObjectOfType<GameplayManager>() != null;
    }

    public void Show()
    {
        content.gameObject.SetActive(true);

        // Counts every Component, including those on inactive objects, once per Show. Update only
        // redraws this cached number, so it stays fixed while the screen is open.
        cachedObjectsCount = FindObjectsByType<Component>(FindObjectsInactive.Include, FindObjectsSortMode.None).Length;
    }

    public void Hide()
    {
        content.gameObject.SetActive(false);
    }
}
