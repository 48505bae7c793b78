/*
 * Maps a time-of-day choice to the light controller call that shows only the matching casual light
 * set; a value with no case only logs an error.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Light settings/Casual settings")]
public class CasualLightSettings : LightSettingsSO
{
    [SerializeField] private TimeOfDay timeOfDay;

    public override void Apply(LightController lightController)
    {
        switch (timeOfDay)
        {
            case TimeOfDay.Day:
                lightController.ShowOnlyCasualDayLight();
                break;
            case TimeOfDay.DawnDusk:
                lightController.ShowOnlyCasualDawnDuskLight();
                break;
            case TimeOfDay.Night:
                lightController.ShowOnlyCasualNightLight();
                break;
            default:
                Debug.LogError($"Time of day ({timeOfDay}) light not implemented");
                break;
        }
    }

    /// <summary>
    /// Declaration order fixes the serialized values, so reordering the members would change the
    /// light that saved assets select.
    /// </summary>
    private enum TimeOfDay
    {
        Day,
        DawnDusk,
        Night
    }
}
