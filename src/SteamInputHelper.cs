/*
 * Shows a Steam Input binding button only when Steam is initialized, its overlay is enabled and at
 * least one controller is connected; otherwise it shows a warning instead. The state is refreshed
 * at Start, whenever the settings content is shown, and every 0.25 realtime seconds while enabled.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SteamInputHelper : MonoBehaviour
{
    [SerializeField] private FloatingButton button;
    [SerializeField] private TextMeshProUGUI warningText;
    [SerializeField] private SettingsContent settingsContent;

    private void Start()
    {
        UpdateState();
        settingsContent.OnShow += UpdateState;

        button.OnClicked += () =>
        {
            var handles = Singleton<InputManager>.GetInstance().ActionsHandler.ConnectedControllers;
            // With no connected controller the click does nothing.
            if (handles.Length == 0)
            {
                return;
            }

            // Opens bindings for the first connected controller only.
            Steamworks.SteamInput.ShowBindingPanel(handles[0]);
        };
    }

    private void OnEnable()
    {
        StartCoroutine(PeriodicStateUpdateCoro());
    }

    private IEnumerator PeriodicStateUpdateCoro()
    {
        while (true)
        {
            // Realtime waiting keeps the refresh running while timeScale is 0.
            yield return new WaitForSecondsRealtime(0.25f);
            UpdateState();
        }
    }

    private void UpdateState()
    {
        var controllerHandles = Singleton<InputManager>.GetInstance().ActionsHandler.ConnectedControllers;

        bool steamOverlayEnabled = SteamManager.Initialized && Steamworks.SteamUtils.IsOverlayEnabled();
        bool controllerConnected = controllerHandles.Length > 0;

        if (steamOverlayEnabled && controllerConnected)
        {
            button.SetActive(true);
            warningText.gameObject.SetActive(false);
        }
        else
        {
            button.SetActive(false);
            warningText.gameObject.SetActive(true);
        }
    }
}
