using UnityEngine;

/// <summary>
/// The player's settings as the game applies them: the settings file loads them in here, the
/// settings and debug screens change them, and gameplay reads them.
/// </summary>
public static class GlobalSettings
{
    /// <summary>
    /// The difficulty of the loaded profile's playthrough; Normal while no profile is loaded.
    /// </summary>
    public static DifficultyLevel DifficultyLevel =>
        PlayerProfileManager.CurrentPlayerProfile?.PlaythroughData?.DifficultyLevel ?? DifficultyLevel.Normal;

    public static bool GodMode { get; set; }

    public static bool TutorialsEnabled { get; set; } = true;

    public static bool DialoguesEnabled { get; set; } = true;

    public static float UIScale { get; set; } = 1f;

    public static float ScreenshakeIntensity { get; set; } = 1f;

    public static float FlashingIntensity { get; set; } = 1f;

    public static bool EnablePlayerFlashing { get; set; }

    public static bool UseMetronome { get; set; }

    public static RefreshRate RefreshRate { get; set; } = new RefreshRate { numerator = 0, denominator = 1 };

    public static bool LimitFramerate { get; set; } = true;

    public static int MaxFramerate { get; set; } = 150;

    public static int PickedMotorIndex { get; set; }

    /// <summary>
    /// Caps the frame rate at MaxFramerate when LimitFramerate is on; otherwise the platform's
    /// default (-1) applies.
    /// </summary>
    public static void ApplyFramerateSettings()
    {
        Application.targetFrameRate = LimitFramerate ? MaxFramerate : -1;
    }

    /// <summary>
    /// Makes the beat events generators open their hit windows as wide as GameConfig's
    /// TimeWindowRange sets for the current difficulty. The window is read each time an event is
    /// generated, so a later change of difficulty applies too.
    /// </summary>
    public static void ApplyTimeWindowSettings()
    {
        foreach (SongBeatEventsGenerator generator in Object.FindObjectsOfType<SongBeatEventsGenerator>(true))
        {
            generator.SetTimeWindowProvider(GetTimeWindow);
        }
    }

    /// <summary>
    /// Null while no GameManager is loaded, which leaves the generator on its own window.
    /// </summary>
    private static TimeWindow GetTimeWindow()
    {
        if (GameManager.Instance == null)
        {
            return null;
        }

        // The range's minimum is negative (seconds before the beat), as TimeWindow wants it
        // positive.
        RangedFloat range = GameManager.Instance.GameConfig.TimeWindowRange.GetValue(DifficultyLevel);
        return new TimeWindow(-range.minValue, range.maxValue);
    }
}
