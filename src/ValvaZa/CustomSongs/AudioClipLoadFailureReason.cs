/*
 * Enumerates audio clip load failure reasons: None or Undefined.
 */
namespace ValvaZa.CustomSongs
{
    public enum AudioClipLoadFailureReason
    {
        None,
        Undefined
    }
}
