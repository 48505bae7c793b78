/// <summary>
/// Four difficulty settings, ordered Easy, Normal, Hard, then Hardcore.
/// </summary>
public enum DifficultyLevel
{
    Easy,
    Normal,
    Hard,
    Hardcore
}
