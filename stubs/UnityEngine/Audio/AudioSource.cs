// Stand-in for UnityEngine.AudioSource (Unity engine): plays its clip on the DSP clock
// (AudioSettings.dspTime). The play position is worked out from the DSP time elapsed since the
// (scheduled) start, times pitch, wrapping when looping; a non-looping clip that has run out, or a
// scheduled end that has passed, stops the source. No sound is output here.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioSourceCurveType
    {
        CustomRolloff
    }

    public enum FFTWindow
    {
        Blackman
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_audioClip;
        [SerializeField] private AudioMixerGroup m_OutputAudioMixerGroup;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private int m_Priority = 128;
        [SerializeField] private AnimationCurve rolloffCustomCurve;

        // Play or PlayScheduled was called and the source has not stopped or run out since.
        private bool scheduled;
        private bool paused;
        private bool pausedBeforeStart;
        private float pausedPosition;
        // The DSP time at which playback starts (or started, or was last re-based: seek, pitch).
        private double startDsp;
        // The clip position, in seconds, at startDsp; while idle, the position the next Play starts at.
        private double startPosition;
        private double endDsp = double.PositiveInfinity;

        public AudioClip clip
        {
            get => m_audioClip;
            set
            {
                if (ReferenceEquals(m_audioClip, value))
                {
                    return;
                }
                // Giving a source another clip stops what it was playing.
                Stop();
                m_audioClip = value;
            }
        }

        public AudioMixerGroup outputAudioMixerGroup
        {
            get => m_OutputAudioMixerGroup;
            set => m_OutputAudioMixerGroup = value;
        }

        public bool playOnAwake
        {
            get => m_PlayOnAwake;
            set => m_PlayOnAwake = value;
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        public float pitch
        {
            get => m_Pitch;
            set
            {
                Rebase();
                m_Pitch = value;
            }
        }

        public bool loop
        {
            get => m_Loop;
            set
            {
                Rebase();
                m_Loop = value;
            }
        }

        public int priority
        {
            get => m_Priority;
            set => m_Priority = Mathf.Clamp(value, 0, 256);
        }

        public bool isPlaying
        {
            get
            {
                Advance();
                return scheduled && !paused;
            }
        }

        // The play position in seconds: the position reached on the DSP clock while playing, the
        // kept position while paused, else the position the next Play starts at (0 after a stop).
        public float time
        {
            get => (float)CurrentPosition();
            set
            {
                double position = Mathf.Max(0f, value);
                if (m_audioClip != null)
                {
                    position = Math.Min(position, m_audioClip.length);
                }
                Advance();
                if (paused)
                {
                    pausedPosition = (float)position;
                    startPosition = position;
                    return;
                }
                var now = AudioSettings.dspTime;
                if (scheduled && now >= startDsp)
                {
                    startDsp = now;
                }
                startPosition = position;
            }
        }

        public int timeSamples
        {
            get
            {
                if (m_audioClip == null)
                {
                    return 0;
                }
                var samples = (int)Math.Floor(CurrentPosition() * m_audioClip.frequency);
                return Mathf.Clamp(samples, 0, Math.Max(0, m_audioClip.samples - 1));
            }
            set => time = m_audioClip == null ? 0f : (float)value / m_audioClip.frequency;
        }

        public void Play()
        {
            PlayScheduled(AudioSettings.dspTime);
        }

        // Starts at the given DSP time (at once when it has passed), from the position set through
        // time beforehand; a source that was already playing starts over from the beginning.
        public void PlayScheduled(double time)
        {
            if (m_audioClip == null)
            {
                return;
            }
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            Advance();
            var now = AudioSettings.dspTime;
            if (paused || (scheduled && now >= startDsp))
            {
                startPosition = 0;
            }
            scheduled = true;
            paused = false;
            startDsp = Math.Max(time, now);
            endDsp = double.PositiveInfinity;
        }

        public void SetScheduledStartTime(double time)
        {
            Advance();
            if (!scheduled)
            {
                return;
            }
            if (paused)
            {
                if (pausedBeforeStart)
                {
                    startDsp = time;
                }
                return;
            }
            var now = AudioSettings.dspTime;
            if (now < startDsp)
            {
                startDsp = Math.Max(time, now);
            }
        }

        public void SetScheduledEndTime(double time)
        {
            Advance();
            if (scheduled)
            {
                endDsp = time;
            }
        }

        public void Stop()
        {
            scheduled = false;
            paused = false;
            pausedBeforeStart = false;
            startPosition = 0;
            endDsp = double.PositiveInfinity;
        }

        public void Pause()
        {
            Advance();
            if (!scheduled || paused)
            {
                return;
            }
            var now = AudioSettings.dspTime;
            pausedPosition = (float)PositionAt(now);
            pausedBeforeStart = now < startDsp;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused)
            {
                return;
            }
            paused = false;
            var now = AudioSettings.dspTime;
            if (pausedBeforeStart)
            {
                startDsp = Math.Max(startDsp, now);
            }
            else
            {
                startPosition = pausedPosition;
                startDsp = now;
            }
            Advance();
        }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve)
        {
            rolloffCustomCurve = curve;
        }

        // The magnitude spectrum of the last samples.Length * 2 frames of the channel played,
        // Blackman windowed and scaled by the volume; zeros while nothing is heard.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples, 0, samples.Length);
            var size = samples.Length * 2;
            if (size < 128 || size > 16384 || (size & (size - 1)) != 0)
            {
                Debug.LogError("GetSpectrumData: the length of the array must be a power of 2 between 64 and 8192.");
                return;
            }
            Advance();
            if (!scheduled || paused || m_audioClip == null || AudioSettings.dspTime < startDsp)
            {
                return;
            }
            var channels = m_audioClip.channels;
            var frames = new float[size * channels];
            var first = timeSamples - size;
            if (first >= 0 || m_Loop)
            {
                // GetData wraps past the clip's end, so a looping window may reach back across it.
                m_audioClip.GetData(frames, ((first % m_audioClip.samples) + m_audioClip.samples) % m_audioClip.samples);
            }
            else
            {
                // Before a full window has played, the frames before the clip's start are silence.
                var played = new float[(size + first) * channels];
                m_audioClip.GetData(played, 0);
                Array.Copy(played, 0, frames, -first * channels, played.Length);
            }
            var re = new double[size];
            var im = new double[size];
            var c = Mathf.Clamp(channel, 0, channels - 1);
            for (var i = 0; i < size; i++)
            {
                var w = 0.42 - 0.5 * Math.Cos(2 * Math.PI * i / (size - 1)) + 0.08 * Math.Cos(4 * Math.PI * i / (size - 1));
                re[i] = frames[i * channels + c] * w * m_Volume;
            }
            Fft(re, im);
            for (var k = 0; k < samples.Length; k++)
            {
                samples[k] = (float)(Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / size);
            }
        }

        private static void Fft(double[] re, double[] im)
        {
            var n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                var bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    (re[i], re[j]) = (re[j], re[i]);
                    (im[i], im[j]) = (im[j], im[i]);
                }
            }
            for (var length = 2; length <= n; length <<= 1)
            {
                var angle = -2 * Math.PI / length;
                for (var i = 0; i < n; i += length)
                {
                    for (var k = 0; k < length / 2; k++)
                    {
                        var wr = Math.Cos(angle * k);
                        var wi = Math.Sin(angle * k);
                        var a = i + k;
                        var b = a + length / 2;
                        var tr = re[b] * wr - im[b] * wi;
                        var ti = re[b] * wi + im[b] * wr;
                        re[b] = re[a] - tr;
                        im[b] = im[a] - ti;
                        re[a] += tr;
                        im[a] += ti;
                    }
                }
            }
        }

        // A source set to play on awake starts when it becomes enabled; disabling stops it.
        internal override void OnBecameEnabled()
        {
            if (m_PlayOnAwake && m_audioClip != null)
            {
                Play();
            }
        }

        internal override void OnBecameDisabled()
        {
            Stop();
        }

        private double CurrentPosition()
        {
            if (paused)
            {
                return pausedPosition;
            }
            Advance();
            return scheduled ? PositionAt(AudioSettings.dspTime) : startPosition;
        }

        private double PositionAt(double dspTime)
        {
            if (dspTime < startDsp)
            {
                return startPosition;
            }
            var position = startPosition + (dspTime - startDsp) * m_Pitch;
            var length = m_audioClip == null ? 0.0 : m_audioClip.samples / (double)m_audioClip.frequency;
            if (m_Loop && length > 0)
            {
                position %= length;
                if (position < 0)
                {
                    position += length;
                }
            }
            return position;
        }

        // Stops the source once its scheduled end has passed or a non-looping clip has run out.
        private void Advance()
        {
            if (!scheduled || paused)
            {
                return;
            }
            var now = AudioSettings.dspTime;
            if (m_audioClip == null || now >= endDsp)
            {
                Stop();
                return;
            }
            if (!m_Loop && now >= startDsp)
            {
                var position = PositionAt(now);
                if (position < 0 || position >= m_audioClip.samples / (double)m_audioClip.frequency)
                {
                    Stop();
                }
            }
        }

        // Makes the current position the new start, so that a change of pitch or loop applies from now.
        private void Rebase()
        {
            Advance();
            if (!scheduled || paused)
            {
                return;
            }
            var now = AudioSettings.dspTime;
            if (now >= startDsp)
            {
                startPosition = PositionAt(now);
                startDsp = now;
            }
        }
    }
}
