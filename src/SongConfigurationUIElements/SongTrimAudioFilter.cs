/*
 * Replaces an AudioSource's output with samples read directly from interleaved clip data, looping
 * one time range of the clip. Set supplies the clip, the range and the DSP time at which the range
 * starts. OnAudioFilterRead then picks the clip position from the DSP time elapsed since then and
 * resamples from the clip rate to the output rate with linear interpolation. Clear stops the
 * output override.
 */
using UnityEngine;

namespace SongConfigurationUIElements
{
    public class SongTrimAudioFilter : MonoBehaviour
    {
        private AudioSource audioSource;

        private AudioClip clip;
        private float[] clipData;

        private float rangeStart;
        private float rangeEnd;

        private double rangeStartTimeDsp;

        private int clipSamples;
        private int clipChannels;
        private float clipLength;
        private int clipFrequency;
        private int position;

        private int sampleRate;

        private float[] resampleBuffer;

        private bool isPlaying;
        private bool isSet;

        private void Awake()
        {
            sampleRate = AudioSettings.outputSampleRate;
            audioSource = GetComponent<AudioSource>();
        }

        /// <summary>
        /// The playing state is read here on the main thread and cached for the audio callback,
        /// which runs off the main thread.
        /// </summary>
        private void LateUpdate()
        {
            isPlaying = audioSource.isPlaying;
        }

        public void Set(AudioClip clip, float[] clipData, float rangeStart, float rangeEnd, double rangeStartTimeDsp)
        {
            this.clip = clip;
            this.clipData = clipData;
            this.rangeStart = rangeStart;
            this.rangeEnd = rangeEnd;
            this.rangeStartTimeDsp = rangeStartTimeDsp;

            clipSamples = clip.samples;
            clipChannels = clip.channels;
            clipLength = clip.length;
            clipFrequency = clip.frequency;

            isSet = true;
        }
        public void Clear() 
        {
            clip = null;
            clipData = null;
            isSet = false;
        }

        private void OnAudioFilterRead(float[] data, int channels)
        {
            // Until Set is called, or while the source is not playing, the source's own output
            // passes through unchanged.
            if (!isSet || !isPlaying) return;

            int rangeStartInSamples = Mathf.RoundToInt(clipSamples * (rangeStart / clipLength));
            int rangeLengthInSamples = Mathf.RoundToInt(clipSamples * (rangeEnd / clipLength)) - rangeStartInSamples;

            if (resampleBuffer == null || resampleBuffer.Length != data.Length)
            {
                resampleBuffer = new float[data.Length];
            }

            // Output frames elapsed since the range start are scaled by clip rate over output rate
            // into clip frames. Example: a 10 s clip at 44100 Hz with a range of 2 to 4 s gives a
            // start of 88200 and a length of 88200. With 48000 Hz output, 96000 frames in gives
            // 88200, which wraps back to the range start.
            int resampleOffset = Mathf.RoundToInt((float)((AudioSettings.dspTime - rangeStartTimeDsp) * sampleRate));

            double cachedClipFrequency = clipFrequency / (float)sampleRate;

            for(int resampleI = 0, length = data.Length / channels; resampleI < length; resampleI++)
            {
                float currentPosition = (float)((resampleOffset + resampleI) * cachedClipFrequency);

                float positionInRange = rangeStartInSamples + currentPosition % rangeLengthInSamples;

                int positionLower = Mathf.FloorToInt(positionInRange);
                int positionUpper = positionLower + 1;

                for (int channel = 0; channel < channels; channel++)
                {
                    int resampleDataIndex = resampleI * channels + channel;

                    // Output channels beyond the clip's channel count reuse its last channel. The
                    // data is interleaved, so the index is frame times channel count plus channel.
                    int clipChannel = Mathf.Min(channel, clipChannels - 1);
                    int clipDataIndexLower = positionLower * clipChannels + clipChannel;
                    int clipDataIndexUpper = positionUpper * clipChannels + clipChannel;

                    float value;

                    // A negative index gives silence; this can happen when the elapsed time is
                    // negative and the range starts near the clip start. At the end of the data,
                    // the last frame is held rather than interpolated.
                    if (clipDataIndexLower < 0)
                    {
                        value = 0f;
                    }
                    else if (clipDataIndexUpper >= clipData.Length)
                    {
                        value = clipData[clipDataIndexLower];
                    }
                    else
                    {
                        value = Mathf.Lerp(clipData[clipDataIndexLower], clipData[clipDataIndexUpper],
                            Mathf.InverseLerp(positionLower, positionUpper, positionInRange));
                    }

                    resampleBuffer[resampleDataIndex] = value;
                }
            }

            System.Array.Copy(resampleBuffer, data, data.Length);
        }
    }
}
