/// <summary>
/// Enumerates times of day: day, dawn or dusk, and night.
/// </summary>
public enum TimeOfDay
{
    Day,
    DawnDusk,
    Night
}
