/*
 * Lets light setups be stored as ScriptableObject assets and applied through ILightSettings.
 */
using UnityEngine;

public abstract class LightSettingsSO : ScriptableObject, ILightSettings
{
    public abstract void Apply(LightController lightController);
}
