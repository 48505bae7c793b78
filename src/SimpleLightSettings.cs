/*
 * Light settings built from a fixed set of lights, where Apply makes them the only active lights
 * in a LightController.
 */
using UnityEngine;

public class SimpleLightSettings : ILightSettings
{
    private Light[] lights;

    public SimpleLightSettings(params Light[] lights)
    {
        this.lights = lights;
    }

    /// <summary>
    /// Registering adds these lights to the controller's list, so later DisableAllLights calls also
    /// reach them.
    /// </summary>
    public void Register(LightController lightController)
    {
        lightController.RegisterLights(lights);
    }

    public void Unregister(LightController lightController)
    {
        lightController.UnregisterLights(lights);
    }

    public void Apply(LightController lightController)
    {
        lightController.EnableOnlyLights(lights);
    }

    public void DisableLights()
    {
        foreach (Light light in lights)
        {
            light.gameObject.SetActive(false);
        }
    }
}
