using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using Utility;

/// <summary>
/// One settings page. The nullable flag tells Start whether Show or Hide already ran, and it keeps
/// the scheme-change handler subscribed at most once.
/// </summary>
public class SettingsContent : MonoBehaviour
{
    [SerializeField]
    private LocalizedString localizedString;

    public LocalizedString LocalizedString => localizedString;

    [SerializeField]
    private SettingsNavigation settingsNavigation;

    public event Action OnShow;

    public IEnumerable<SettingsScreenSystem.ISetting> Settings { get; private set; }

    private IReadOnlyList<IHideableSetting> hideableSettings;

    private bool? shown;

    private void Awake()
    {
        // Takes one ISetting per child, including inactive children.
        Settings = gameObject.GetFirstComponentPerChild<SettingsScreenSystem.ISetting>(true);
        hideableSettings = gameObject.GetComponentsInChildren<IHideableSetting>();
    }

    public void InitInputs(InputsDispatcher inputsDispatcher, object inputsContextOwner)
    {
        settingsNavigation.InitInputs(inputsDispatcher, inputsContextOwner, true);
    }

    private void Start()
    {
        if (shown == null)
        {
            // If Show wasn't called for some reason, we disable the navigation.
            if (settingsNavigation != null)
            {
                settingsNavigation.Disable();
            }

            shown = false;
        }
    }

    public void Show()
    {
        // Navigation is enabled on every call, even when already shown, before the early return.
        gameObject.SetActive(true);

        // Show should be called in some on Start of the parent. By this time any negative focus path SettingsButtons would have set its Active off,
        // and prevented the comand from take effect. Therefore, we explicity want to enable the navigation every time we are shown.
        if (settingsNavigation != null)
        {
            settingsNavigation.Enable();
        }

        if (shown == true)
        {
            return;
        }

        shown = true;

        // Subscribed only on the first transition to shown and removed in Hide, keeping
        // subscription and flag paired.
        Singleton<InputManager>.GetInstance().OnSchemeChanged += OnSchemeChanged;
        OnShow?.Invoke();
    }

    public void Hide()
    {
        // Navigation is disabled and settings are hidden on every call, even when already hidden;
        // only the handler removal depends on the flag.
        gameObject.SetActive(false);
        if (settingsNavigation != null)
        {
            settingsNavigation.Disable();
        }

        foreach (var setting in hideableSettings)
        {
            setting.Hide();
        }

        if (shown == false)
        {
            return;
        }

        shown = false;

        Singleton<InputManager>.GetInstance().OnSchemeChanged -= OnSchemeChanged;
    }

    public void InterruptSettingsInteraction()
    {
        foreach (var setting in hideableSettings)
        {
            setting.Hide();
        }
    }

    private void OnSchemeChanged(InputManager.SchemeChangeData schemeChangeContext)
    {
        if (schemeChangeContext.CausedByMouseMovement)
        {
            // Mouse movement clears the selected button.
            settingsNavigation.SelectButton(null);
        }
    }

    public void DisableNavigation()
    {
        if (settingsNavigation != null)
        {
            settingsNavigation.Disable();
        }
    }

    public void ResetNavigation()
    {
        if (settingsNavigation != null)
        {
            settingsNavigation.Restart();
        }
    }
}
