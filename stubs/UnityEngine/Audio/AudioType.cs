// Stand-in for UnityEngine.AudioType (Unity engine): the audio file formats a download handler decodes.
namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        MPEG = 13,
        OGGVORBIS = 14,
        WAV = 20
    }
}
