/*
 * Groups the full-song playback strip: waveform image, playback area with its time indicator, and
 * the play/pause button. It relays the area's and button's events outward and forwards clip,
 * progress and paused-state calls inward to those parts.
 */
using System;
using UnityEngine;

namespace SongConfigurationUIElements
{
    public class PlaybackSection : MonoBehaviour
    {
        [SerializeField]
        private PlaybackArea playbackArea;
        [SerializeField]
        private WaveformImage waveformImage;
        [SerializeField]
        private PlayPauseButton playPauseBtn;

        public RectTransform PlaybackRect => (RectTransform) playbackArea.transform;
        public float GetProgress() => playbackArea.Progress;

        public event Action<PlaybackArea.ProgressChange> OnProgressChangedWithMouse;
        public event Action OnPlayPausePressed;

        private void Awake()
        {
            // Forwards every notified change of the area, including calls to SetTimeIndicator
            // below with notifyChanged true, not only mouse moves.
            playbackArea.OnChanged += progressChange => { OnProgressChangedWithMouse?.Invoke(progressChange); };
            playPauseBtn.OnClicked += () => { OnPlayPausePressed?.Invoke(); };
        }

        public void SetClip(AudioClip clip, float[] clipData, WaveformDataManager waveformDataManager = null)
        {
            // The whole clip is drawn, from normalized 0 to 1.
            waveformImage.SetClip(clip, clipData, 0f, 1f, 2000, waveformDataManager);
        }

        public void Clear()
        {
            waveformImage.Clear();
        }

        public void SetTimeIndicator(float songProgress, bool notifyChanged)
        {
            playbackArea.SetTimeIndicator(songProgress, notifyChanged);
        }

        public void SetProgress(float newProgress)
        {
            // Never notifies, so it does not raise OnProgressChangedWithMouse.
            playbackArea.SetTimeIndicator(newProgress, false);
        }

        public void ShowPaused()
        {
            playPauseBtn.ShowPaused();
        }
        public void ShowUnpaused() 
        {
            playPauseBtn.ShowUnpaused();
        }
    }
}
