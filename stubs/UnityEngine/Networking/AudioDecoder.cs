// Part of the UnityEngine.Networking stand-in (no engine counterpart): decodes WAV through
// NAudio.Core, MP3 through NLayer and Ogg Vorbis through NVorbis into interleaved float samples.
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using NLayer;
using NVorbis;

namespace UnityEngine.Networking
{
    internal static class AudioDecoder
    {
        private const int ChunkFrames = 16384;

        // The decoded clip, or null when the data is not of the type or holds no samples.
        internal static AudioClip Decode(byte[] data, AudioType type, string name)
        {
            if (type == AudioType.UNKNOWN)
            {
                type = Sniff(data);
            }
            try
            {
                float[] samples;
                int channels;
                int frequency;
                using (var stream = new MemoryStream(data, false))
                {
                    switch (type)
                    {
                        case AudioType.WAV:
                            using (var reader = new WaveFileReader(stream))
                            {
                                channels = reader.WaveFormat.Channels;
                                frequency = reader.WaveFormat.SampleRate;
                                var provider = reader.ToSampleProvider();
                                samples = ReadAll(channels, provider.Read);
                            }
                            break;
                        case AudioType.MPEG:
                            using (var reader = new MpegFile(stream))
                            {
                                channels = reader.Channels;
                                frequency = reader.SampleRate;
                                samples = ReadAll(channels, reader.ReadSamples);
                            }
                            break;
                        case AudioType.OGGVORBIS:
                            using (var reader = new VorbisReader(stream, false))
                            {
                                channels = reader.Channels;
                                frequency = reader.SampleRate;
                                samples = ReadAll(channels, reader.ReadSamples);
                            }
                            break;
                        default:
                            return null;
                    }
                }
                if (channels <= 0 || frequency <= 0 || samples.Length < channels)
                {
                    return null;
                }
                return AudioClip.FromSamples(name, samples, channels, frequency);
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                return null;
            }
        }

        private static float[] ReadAll(int channels, Func<float[], int, int, int> read)
        {
            var all = new List<float>();
            var buffer = new float[ChunkFrames * Math.Max(1, channels)];
            int count;
            while ((count = read(buffer, 0, buffer.Length)) > 0)
            {
                for (var i = 0; i < count; i++)
                {
                    all.Add(buffer[i]);
                }
            }
            // A last partial frame is dropped.
            var whole = all.Count - all.Count % Math.Max(1, channels);
            return whole == all.Count ? all.ToArray() : all.GetRange(0, whole).ToArray();
        }

        private static AudioType Sniff(byte[] data)
        {
            bool StartsWith(string tag)
            {
                if (data.Length < tag.Length)
                {
                    return false;
                }
                for (var i = 0; i < tag.Length; i++)
                {
                    if (data[i] != tag[i])
                    {
                        return false;
                    }
                }
                return true;
            }

            if (StartsWith("RIFF"))
            {
                return AudioType.WAV;
            }
            if (StartsWith("OggS"))
            {
                return AudioType.OGGVORBIS;
            }
            if (StartsWith("ID3") || (data.Length > 1 && data[0] == 0xFF && (data[1] & 0xE0) == 0xE0))
            {
                return AudioType.MPEG;
            }
            return AudioType.UNKNOWN;
        }
    }
}
