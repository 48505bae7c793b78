// Stand-in for UnityEngine.Video.VideoClip (Unity engine): a video asset, which holds no frames here.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
    }
}
