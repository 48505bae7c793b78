/*
 * A debug screen that registers with the DebugUIManager on Start. While its content is visible, it
 * rebuilds its text every frame with the profile index, the beaten-game flag, and every instance
 * field of the playthrough data, public and private, read through reflection. Show and Hide only
 * toggle the content object, and CanShow always allows showing.
 */
using System.Reflection;
using TMPro;
using UnityEngine;

public class ProfileDebug : MonoBehaviour, DebugUIManager.IScreen
{
    [SerializeField] private RectTransform content;
    [SerializeField] private TextMeshProUGUI text;

    private void Start()
    {
        content.gameObject.SetActive(false);
        Singleton<DebugUIManager>.GetInstance().RegisterScreen(this);
    }

    void Update()
    {
        // Skipping while hidden avoids reflection and string building every frame for a screen
        // nobody can see.
        if (!content.gameObject.activeInHierarchy)
            return;
        var debugTextBuilder = new DebugTextBuilder();
        
        debugTextBuilder.AppendLine($"Profile index: {PlayerProfileManager.CurrentProfileIndex}");

        var profile = PlayerProfileManager.CurrentPlayerProfile;
        // With no current profile, only the index line is shown.
        if (profile != null)
        {
            void AppendBool(string name, bool value)
            {
                debugTextBuilder.AppendLine($"{name}: {value}");
            }

            debugTextBuilder.AppendLine("Profile data");
            debugTextBuilder.IncreaseIndent();
            AppendBool("Beaten game", profile.BeatenGame);
            
            debugTextBuilder.AppendLine("Playthrough data:");
            debugTextBuilder.IncreaseIndent();
            
            // Each field prints through string interpolation, so collections and other objects
            // show whatever their ToString returns, often just a type name.
            foreach (FieldInfo field in profile.PlaythroughData.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                debugTextBuilder.AppendLine($"{field.Name}: {field.GetValue(profile.PlaythroughData)}");
            }
        }
        
        text.text = debugTextBuilder.Build();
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
