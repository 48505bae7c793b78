/*
 * Enumerates song space options: full clip or trimmed clip.
 */
namespace SongConfigurationUIElements
{
    public enum SongSpace
    {
        FullClip,
        TrimmedClip,
    }
}
