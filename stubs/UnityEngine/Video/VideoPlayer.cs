// Stand-in for UnityEngine.Video.VideoPlayer (Unity engine), plain: no video is decoded or shown;
// it keeps its clip and whether it is playing.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        [SerializeField] private VideoClip m_VideoClip;

        public VideoClip clip
        {
            get => m_VideoClip;
            set
            {
                if (ReferenceEquals(m_VideoClip, value))
                {
                    return;
                }
                Stop();
                m_VideoClip = value;
            }
        }

        public bool isPlaying { get; private set; }

        // There is nothing to load here: the clip is ready as soon as it is set.
        public void Prepare()
        {
        }

        public void Play()
        {
            if (m_VideoClip == null)
            {
                return;
            }
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
