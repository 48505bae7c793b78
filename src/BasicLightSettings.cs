/*
 * Light preset asset that, depending on one serialized flag, either shows only the directional
 * light or turns every light off on the given controller.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Light settings/Basic settings")]
public class BasicLightSettings : LightSettingsSO
{
    [SerializeField]
    private bool useDirectionalLight = false;
    
    public override void Apply(LightController lightController)
    {
        if (useDirectionalLight)
            lightController.ShowOnlyDirectionalLight();
        else
            lightController.DisableAllLights();
    }
}
