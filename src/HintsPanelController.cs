/*
 * Builds the row of input hints by cloning a hidden template under the template's parent. A new
 * hint triggers an immediate rebuild, while later changes a hint reports only set a flag that
 * Update turns into a single rebuild. A rebuild refreshes every active child hint and then forces
 * the horizontal layout to recalculate.
 */
using InputActionsSystem;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class HintsPanelController : MonoBehaviour
{
    [SerializeField] private InputHint inputHintTemplate;
    [SerializeField] private HorizontalLayoutGroup layout;

    private bool rebuildScheduled = false;

    private void Awake()
    {
        // The template stays inactive and never shows itself; each clone is activated as it is
        // made.
        inputHintTemplate.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Uses the delay so that other objects like text have dealt with their rendering first.
        if (rebuildScheduled)
        {
            rebuildScheduled = false;
            Rebuild();
        }
    }

    public InputHint CreateHint(IInputAction inputAction, LocalizedString hintLString)
    {
        // The empty text is replaced as soon as the localized string is set on the hint.
        InputHint hint = CreateHint(inputAction, "");
        hint.SetLocalizedString(hintLString);

        return hint;
    }

    public InputHint CreateHint(IInputAction inputAction, string hintText)
    {
        InputHint instance = Instantiate(inputHintTemplate, inputHintTemplate.transform.parent);

        // Show the created instance.
        instance.gameObject.SetActive(true);

        instance.SetContent(inputAction, hintText);

        Rebuild();
        instance.OnChanged += ScheduleRebuild;

        return instance;
    }

    public void HideAll()
    {
        // GetComponentsInChildren skips inactive objects by default, so hints that are already
        // hidden are left untouched here and in Rebuild.
        foreach (var hint in GetComponentsInChildren<InputHint>())
        {
            hint.gameObject.SetActive(false);
        }
    }

    public void ShowOnly(params InputHint[] hints)
    {
        HideAll();
        foreach (var hint in hints)
        {
            hint.gameObject.SetActive(true);
        }
        Rebuild();
    }

    public void Rebuild()
    {
        foreach (var hint in GetComponentsInChildren<InputHint>())
        {
            hint.Rebuild();
        }

        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)layout.transform);
    }

    public void ScheduleRebuild()
    {
        rebuildScheduled = true;
    }
}
