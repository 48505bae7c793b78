/// <summary>
/// Exposes a level-thumbnail generation flag that only this class can set.
/// </summary>
public static class PlayModeCustomization
{
    public static bool GenerateLevelThumbnails { get; private set; }
}
