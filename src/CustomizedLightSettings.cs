/*
 * Turns an arbitrary callback into light settings, so a caller can apply any custom change through
 * a LightController.
 */
using System;

public class CustomizedLightSettings : ILightSettings
{
    private Action<LightController> applyLightSettings;

    public CustomizedLightSettings(Action<LightController> applyLightSettings)
    {
        this.applyLightSettings = applyLightSettings;
    }

    public void Apply(LightController lightController)
    {
        // A null callback makes Apply do nothing.
        applyLightSettings?.Invoke(lightController);
    }
}
