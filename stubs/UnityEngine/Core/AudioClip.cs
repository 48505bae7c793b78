// Stand-in for UnityEngine.AudioClip (Unity engine): holds real interleaved samples. A clip made with
// a PCM reader callback is filled from it, chunk by chunk, as the engine does for non-streamed clips.
using System;

namespace UnityEngine
{
    public enum AudioClipLoadType
    {
        DecompressOnLoad,
        Streaming = 2
    }

    public enum AudioDataLoadState
    {
        Unloaded,
        Loaded = 2
    }

    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);

        public delegate void PCMSetPositionCallback(int position);

        private const int ReaderChunkFrames = 4096;

        private float[] data;
        private PCMReaderCallback reader;

        private AudioClip()
        {
        }

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public float length => frequency == 0 ? 0f : (float)samples / frequency;

        public AudioClipLoadType loadType { get; private set; }

        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Unloaded;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return Create(name, lengthSamples, channels, frequency, stream, null, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (channels <= 0 || frequency <= 0 || lengthSamples <= 0)
            {
                throw new ArgumentException("AudioClip.Create: length, channels and frequency must be positive.");
            }
            var clip = new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                loadType = stream ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad,
                data = new float[lengthSamples * channels],
                reader = pcmreadercallback
            };
            // The reader fills the whole clip here, at creation, even when stream is true; Unity
            // calls the reader for a streamed clip on demand as it plays, rather than all at once
            // here.
            pcmsetpositioncallback?.Invoke(0);
            clip.ReadFromCallback();
            clip.loadState = AudioDataLoadState.Loaded;
            return clip;
        }

        internal static AudioClip FromSamples(string name, float[] interleaved, int channels, int frequency)
        {
            var clip = Create(name, Math.Max(1, interleaved.Length / channels), channels, frequency, false);
            Array.Copy(interleaved, clip.data, Math.Min(interleaved.Length, clip.data.Length));
            return clip;
        }

        private void ReadFromCallback()
        {
            if (reader == null)
            {
                return;
            }
            var chunk = new float[ReaderChunkFrames * channels];
            for (var offset = 0; offset < data.Length; offset += chunk.Length)
            {
                var count = Math.Min(chunk.Length, data.Length - offset);
                var buffer = count == chunk.Length ? chunk : new float[count];
                reader(buffer);
                Array.Copy(buffer, 0, data, offset, count);
            }
        }

        public bool LoadAudioData()
        {
            // The samples always stay in memory in this stub, so loading and unloading only change
            // loadState, unlike Unity, which actually loads or frees the audio data.
            loadState = AudioDataLoadState.Loaded;
            return true;
        }

        public bool UnloadAudioData()
        {
            loadState = AudioDataLoadState.Unloaded;
            return true;
        }

        // Copies data.Length values from the sample offsetSamples on; reading past the end wraps.
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0)
            {
                return false;
            }
            var start = offsetSamples * channels;
            for (var i = 0; i < data.Length; i++)
            {
                data[i] = this.data[(start + i) % this.data.Length];
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0)
            {
                return false;
            }
            var start = offsetSamples * channels;
            for (var i = 0; i < data.Length; i++)
            {
                this.data[(start + i) % this.data.Length] = data[i];
            }
            return true;
        }

        internal override Object CloneAsset()
        {
            var copy = (AudioClip)base.CloneAsset();
            copy.data = (float[])data.Clone();
            return copy;
        }
    }
}
