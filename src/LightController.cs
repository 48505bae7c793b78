/*
 * Switches scene lighting by activating and deactivating the GameObjects that carry Light
 * components. Awake gathers every child Light, inactive ones included, into one list, and other
 * code can add lights to it or remove them. Each ShowOnly and EnableOnly call first deactivates
 * everything in that list and then reactivates the requested lights. Because whole GameObjects are
 * toggled, anything else on those objects goes on and off with the light.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class LightController : MonoBehaviour
{
    [SerializeField] Light directionalLight;
    [SerializeField] Light danceFloorLight;
    [SerializeField] Light gardensLight;
    [SerializeField] Light metroLight;
    [SerializeField] Light casualDayLight;
    [SerializeField] Light casualDawnDuskLight;
    [SerializeField] Light casualNightLight;

    /// <summary>
    /// DisableAllLights reaches only the lights in this list, so a serialized light that is neither
    /// a child nor registered stays in whatever state it was left.
    /// </summary>
    private List<Light> allLights = new();

    private void Awake()
    {
        allLights.AddRange(GetComponentsInChildren<Light>(true));
    }

    public void RegisterLights(params Light[] lightsToRegister)
    {
        // Duplicates are kept, and UnregisterLights removes every copy of each passed light at
        // once.
        allLights.AddRange(lightsToRegister);
    }

    public void UnregisterLights(params Light[] lightsToUnregister)
    {
        allLights.RemoveAll(light => lightsToUnregister.Contains(light));
    }

    public void ShowOnlyDirectionalLight()
    {
        DisableAllLights();

        directionalLight.gameObject.SetActive(true);
    }

    public void ShowOnlyDanceFloorLight()
    {
        DisableAllLights();

        danceFloorLight.gameObject.SetActive(true);
    }

    public void ShowOnlyGardensLight()
    {
        DisableAllLights();

        gardensLight.gameObject.SetActive(true);
    }

    public void ShowOnlyMetroLight()
    {
        DisableAllLights();

        metroLight.gameObject.SetActive(true);
    }

    public void ShowOnlyCasualDayLight()
    {
        DisableAllLights();

        casualDayLight.gameObject.SetActive(true);
    }

    public void ShowOnlyCasualDawnDuskLight()
    {
        DisableAllLights();

        casualDawnDuskLight.gameObject.SetActive(true);
    }

    public void ShowOnlyCasualNightLight()
    {
        DisableAllLights();

        casualNightLight.gameObject.SetActive(true);
    }

    /// <summary>
    /// Deactivates only the directional light and leaves every other light as it is.
    /// </summary>
    public void HideDirectionalLight()
    {
        directionalLight.gameObject.SetActive(false);
    }

    public void EnableOnlyLights(params Light[] lightsToEnable)
    {
        DisableAllLights();

        foreach (Light light in lightsToEnable)
        {
            light.gameObject.SetActive(true);
        }
    }

    public void DisableAllLights()
    {
        foreach (Light light in allLights)
        {
            light.gameObject.SetActive(false);
        }
    }
}
