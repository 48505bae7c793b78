/*
 * Plays a song's full clip on a looping AudioSource, while a SongTrimAudioFilter on the same
 * object replaces the output with the trimmed range, looped. Play anchors the song to the DSP
 * clock. Progress is then the DSP time since the trim start divided by the range length, so its
 * integer part counts completed loops, which UpdateState turns into a loop flag. Remap converts
 * between this trimmed progress and normalized song progress.
 */
using UnityEngine;
using MibeNo.Utility;

namespace SongConfigurationUIElements
{
    public class SongPlayer
    {
        public bool IsPlaying => fullClip != null && !stopped;
        public double SongStartDspTime => songBeginDsp;
        private bool stopped = true; //overrides "playing"
        private float PlayRangeLength => playRangeEnd - playRangeStart;

        private AudioSource audioSource;

        private AudioClip fullClip;
        private AudioClip audioSourceClip;
        private float[] fullClipData;

        private float previousTrimmedClipProgress = 0f;

        /// <summary>
        /// The DSP times at which song position zero and the trim start would play. Both are set in
        /// Play.
        /// </summary>
        private double songBeginDsp;
        private double trimBeginDsp;

        /// <summary>
        /// The DSP time of the last Stop; progress stays frozen at this value while stopped.
        /// </summary>
        private double stopTime;

        private float playRangeStart;
        private float playRangeEnd;

        private float audioOffset;

        public SongPlayer(AudioSource audioSource)
        {
            this.audioSource = audioSource;
            SetClip(null, null, 0f);
            // Looping keeps the source playing past the clip end. The filter depends on this
            // because it checks the source's playing state.
            audioSource.loop = true;
        }

        public StateUpdateResult UpdateState()
        {
            if (fullClip == null)
                return null;

            float current = GetTrimmedProgressUnclamped();
            // A wrap is detected when the integer part grows; for example, going from 0.97 to 1.02
            // flags a loop.
            bool loopedOver = Mathf.FloorToInt(current) > Mathf.FloorToInt(previousTrimmedClipProgress);

            previousTrimmedClipProgress = current;

            return new StateUpdateResult(loopedOver);
        }

        public void SetClip(AudioClip fullClip, float[] clipData, float audioOffset)
        {
            this.fullClip = fullClip;
            this.audioOffset = audioOffset;

            if (fullClip == null)
            {
                fullClipData = null;
                return;
            }

            // A new clip resets the play range to the whole clip.
            playRangeStart = 0f;
            playRangeEnd = fullClip.length;
            fullClipData = clipData;

            UpdateAudioSourceClip();
        }
        public void Clear()
        {
            fullClip = null;
            fullClipData = null;

            if (audioSource != null)
            {
                SongTrimAudioFilter filter = audioSource.gameObject.GetComponent<SongTrimAudioFilter>();

                if (filter != null)
                {
                    filter.Clear();
                }
            }
        }

        public void SetPlayRangeStart(float playRangeStart)
        {
            this.playRangeStart = playRangeStart;

            UpdateAudioSourceClip();
        }
        public void SetPlayRangeEnd(float playRangeEnd)
        {
            this.playRangeEnd = playRangeEnd;

            UpdateAudioSourceClip();
        }

        private void UpdateAudioSourceClip()
        {
            // The source always gets the full clip, and the range is applied only by the filter.
            audioSourceClip = fullClip;
            audioSource.clip = audioSourceClip;
        }

        public void Play(float startNormalized)
        {
            if (audioSourceClip == null || fullClip == null) return;

            startNormalized = Mathf.Clamp01(startNormalized);
            float trimmed = Mathf.Clamp01(SongProgressToTrimmedProgress(startNormalized));
            stopped = false;

            // Example: with a 100 s clip, a range of 20 to 60 s and a start of 0.3, songBeginDsp
            // is now minus 30 s and trimBeginDsp is now minus 10 s. Trimmed progress is then 10/40
            // = 0.25, which GetSongProgress maps back to 0.3.
            songBeginDsp = SmoothDSP.ValueOnFrameStart - startNormalized * fullClip.length;
            trimBeginDsp = songBeginDsp + playRangeStart;

            SongTrimAudioFilter filter = audioSource.gameObject.GetComponent<SongTrimAudioFilter>();

            if (filter == null)
                filter = audioSource.gameObject.AddComponent<SongTrimAudioFilter>();
            
            // The filter is created on first use, and its range start time includes the audio
            // offset.
            filter.Set(fullClip, fullClipData, playRangeStart, playRangeEnd, trimBeginDsp + audioOffset);

            audioSource.Stop();
            audioSource.clip = audioSourceClip;
            audioSource.Play();

            // Resets the loop baseline so the jump to a new position is not counted as a wrap.
            previousTrimmedClipProgress = GetTrimmedProgressUnclamped();
        }
        public void Stop()
        {
            stopped = true;
            audioSource.Stop();
            stopTime = SmoothDSP.ValueOnFrameStart;
        }

        public float SongProgressToTrimmedProgress(float songProgress)
        {
            return MathUtility.Remap(playRangeStart / fullClip.length, playRangeEnd / fullClip.length, 0, 1, songProgress);
        }
        public float TrimmedProgressToSongProgress(float trimmedProgress)
        {
            return MathUtility.Remap(0, 1, playRangeStart / fullClip.length, playRangeEnd / fullClip.length, trimmedProgress);
        }

        public float GetSongProgress()
        {
            // Only the fractional part is used, so while looping the result stays inside the play
            // range.
            return MathUtility.Remap(0, 1, playRangeStart / fullClip.length, playRangeEnd / fullClip.length, GetTrimmedProgressUnclamped() % 1f);
        }

        private float GetSongProgressUnclamped()
        {
            return MathUtility.Remap(0, 1, playRangeStart / fullClip.length, playRangeEnd / fullClip.length, GetTrimmedProgressUnclamped());
        }

        public float GetTrimmedSegmentProgress()
        {
            return GetTrimmedProgressUnclamped() % 1f;
        }

        private float GetTrimmedProgressUnclamped()
        {
            if (!stopped)
                return (float)(SmoothDSP.CalculateCurrentDSPTime() - trimBeginDsp) / PlayRangeLength;
            else
                return (float)(stopTime - trimBeginDsp) / PlayRangeLength;
        }

        public class StateUpdateResult 
        {
            public bool LoopedOver { get; }

            public StateUpdateResult(bool loopedOver)
            {
                LoopedOver = loopedOver;
            }
        }
    }
}
