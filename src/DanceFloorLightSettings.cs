/*
 * Light settings asset that, when applied, makes the light controller show only the dance floor
 * light.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Light settings/Dance floor settings")]
public class DanceFloorLightSettings : LightSettingsSO
{
    public override void Apply(LightController lightController)
    {
        lightController.ShowOnlyDanceFloorLight();
    }
}
