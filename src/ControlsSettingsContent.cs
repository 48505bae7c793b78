/*
 * Switches the controls settings page between the rebindable mappings list and a Steam Input
 * section. The choice depends on whether Steam is initialized and a gamepad is active in hybrid
 * mode. UpdateState recomputes it on Start, whenever the settings content is shown, and on input
 * manager mode or scheme changes. It remembers the last display mode so that in-progress rebinds
 * are cancelled only when switching into Steam mode. It then has navigation re-check the hovered
 * button.
 */
using InputActionsSystem.UnitySteamHybrid;
using UnityEngine;

public class ControlsSettingsContent : MonoBehaviour
{
    [SerializeField]
    private SettingsContent settingsContent;

    [SerializeField]
    private GameObject steamInputBtnSection;
    [SerializeField]
    private GameObject mappingsContent;

    [SerializeField]
    private SettingsNavigation navigation;

    /// <summary>
    /// Null until the first UpdateState, so the first computation always counts as a change of
    /// mode.
    /// </summary>
    private DisplayMode? currentDisplayMode;

    private void Start()
    {
        UpdateState();

        settingsContent.OnShow += UpdateState;

        Singleton<InputManager>.GetInstance().OnActiveModeChanged += MappingsSection_OnActiveModeChanged;
        Singleton<InputManager>.GetInstance().OnSchemeChanged += OnSchemeChanged;
    }

    private void OnDestroy()
    {
        Singleton<InputManager>.GetInstance().OnActiveModeChanged -= MappingsSection_OnActiveModeChanged;
        Singleton<InputManager>.GetInstance().OnSchemeChanged -= OnSchemeChanged;
    }

    private void MappingsSection_OnActiveModeChanged(InputSystemType obj)
    {
        UpdateState();
    }

    private void OnSchemeChanged(InputManager.SchemeChangeData data)
    {
        UpdateState();
    }

    private void UpdateState()
    {
        InputManager inputManager = Singleton<InputManager>.GetInstance();

        // A gamepad counts only in hybrid mode and only when its type is not None.
        bool gamepadConnected = inputManager.ActiveMode == InputSystemType.UnitySteamHybrid
            && inputManager.ActiveGamepad != GamepadType.None;

        // Example: Steam initialized but ActiveGamepad is None gives Unity mode, so the mappings
        // list is shown.
        DisplayMode displayMode = SteamManager.Initialized && gamepadConnected
            ? DisplayMode.SteamInputSystem : DisplayMode.UnityInputSystem;

        if (displayMode == DisplayMode.SteamInputSystem)
        {
            mappingsContent.gameObject.SetActive(false);
            steamInputBtnSection.gameObject.SetActive(true);
        }
        else
        {
            mappingsContent.gameObject.SetActive(true);
            steamInputBtnSection.gameObject.SetActive(false);

        }

        // Cancels rebinds only on a transition into Steam mode, including the first call while the
        // field is null. The true argument includes inactive children, which matters because the
        // mappings content was just deactivated.
        if (currentDisplayMode != displayMode && displayMode != DisplayMode.UnityInputSystem)
        {
            Debug.Log("Cancel rebinds");

            foreach (RebindActionUI actionUI in GetComponentsInChildren<RebindActionUI>(true))
            {
                actionUI.CancelRebindOperation();
            }
        }

        currentDisplayMode = displayMode;

        // The set of visible buttons may have just changed, so the hovered button may now be
        // hidden.
        navigation.MakeSureHoveredButtonValid();
    }

    private enum DisplayMode
    {
        UnityInputSystem = 0,
        SteamInputSystem = 1
    }
}
