/*
 * Switches between the SettingsContent children under this object, showing one at a time and
 * setting the title to its localized name.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Utility;

public class SettingsContentController : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI title;

    public SettingsContent CurrentContent => currentContent;
    private SettingsContent currentContent;

    private SettingsContent[] contents;
    public IReadOnlyList<SettingsContent> AllContents => contents;

    private void Awake()
    {
        // Includes inactive children so that hidden pages are found too.
        contents = GetComponentsInChildren<SettingsContent>(true);
    }

    public void ShowContent(SettingsContent content)
    {
        currentContent = content;

        // Every other page is hidden before the chosen one is shown.
        foreach (var c in contents.Except(content))
        {
            c.Hide();
        }

        content.Show();
        // Setting StringReference on the title's LocalizeStringEvent makes the title display the
        // content's localized name.
        title.GetComponent<UnityEngine.Localization.Components.LocalizeStringEvent>().StringReference = content.LocalizedString;
    }

    public void DisableNavigation()
    {
        foreach (var content in contents)
        {
            content.DisableNavigation();
        }
    }
}
