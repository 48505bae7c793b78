/*
 * Holds one song file chosen by the user, with its tempo settings, and manages the audio clips
 * decoded from it. A clip loads either asynchronously through an AudioClipLoadOp, whose finish
 * handler fills GeneratedAudioClip, or synchronously, and a synchronous load also completes any
 * pending operation with its own result. Beat detection, sample caching and the trimmed,
 * BPM-limited copy all read GeneratedAudioClip. generatedClipData caches its samples until a new
 * clip is loaded or ClearGeneratedData frees everything. A TrimEnd of 0 is treated as unset and is
 * replaced by the clip length once a clip exists.
 */
using BeatAnalysis;
using System;
using System.IO;
using MibeNo;
using UnityEngine;
using UnityEngine.Networking;

namespace ValvaZa.CustomSongs
{
    /// <summary>
    /// Outcome of a clip load: a failure carries a null clip, and Success is derived from
    /// FailureReason alone.
    /// </summary>
    public class AudioClipLoadResult
    {
        public bool Success => FailureReason == AudioClipLoadFailureReason.None;
        public AudioClip AudioClip { get; }
        public AudioClipLoadFailureReason FailureReason { get; }

        public static AudioClipLoadResult CreateSuccess(AudioClip audioClip) => new AudioClipLoadResult(audioClip, AudioClipLoadFailureReason.None);
        public static AudioClipLoadResult CreateFailure(AudioClipLoadFailureReason failureReason) => new AudioClipLoadResult(null, failureReason);

        private AudioClipLoadResult(AudioClip audioClip, AudioClipLoadFailureReason failureReason)
        {
            AudioClip = audioClip;
            FailureReason = failureReason;
        }
    }

    public class CustomSongData
    {
        public event Action OnBpmChanged;

        public string FilePath { get; }
        public string Name { get; }
        public float BPM { get; private set; }
        public float DetectedBpm { get; private set; }
        public float NormalizedBeatOffset { get; private set; }
        /// <summary>
        /// Recomputed from NormalizedBeatOffset and BPM on every read, so it follows SetBPM and
        /// SetNormalizedBeatOffset without being stored.
        /// </summary>
        public float BeatOffset => BeatSystem.DenormalizeBeatOffset(NormalizedBeatOffset, BPM);
        public float DetectedNormalizedOffset { get; private set; }
        public float TrimStart { get; private set; }
        public float TrimEnd { get; private set; }
        public float VolumeScale { get; } = 1;
        public AudioClip GeneratedAudioClip { get; private set; }
        public AudioClip StreamedClip { get; private set; }
        public AudioClipLoadOp AudioClipLoadOperation { get; private set; }

        /// <summary>
        /// Interleaved samples of GeneratedAudioClip, filled lazily by GetClipData and reset to
        /// null whenever the clip is replaced or cleared, so the cache never outlives its clip.
        /// </summary>
        private float[] generatedClipData = null;
        /// <summary>
        /// Kept so the handler can be detached from the operation it was attached to, when a newer
        /// load replaces it or GenerateAudioClip finishes that operation itself.
        /// </summary>
        private Action audioClipLoadOperationCallback;

        public CustomSongData(string filePath, string name, float bpm, float normalizedBeatOffset, float trimStart, float trimEnd, float volumeScale, float detectedBpm, float detectedNormalizedOffset)
        {
            FilePath = filePath;
            Name = name;
            BPM = bpm;
            NormalizedBeatOffset = normalizedBeatOffset;
            TrimStart = trimStart;
            TrimEnd = trimEnd;
            VolumeScale = volumeScale;
            DetectedBpm = detectedBpm;
            DetectedNormalizedOffset = detectedNormalizedOffset;
        }

        public AudioClipLoadOp GenerateAudioClipAsync(MonoBehaviour coroutineOwner)
        {
            // Detach from the earlier operation first; otherwise its late finish would overwrite
            // GeneratedAudioClip with the older result.
            if (AudioClipLoadOperation != null)
            {
                AudioClipLoadOperation.OnFinished -= audioClipLoadOperationCallback;
            }

            AudioClipLoadOperation = CustomSongsLoader.CreateAudioClipFromFileAsync(coroutineOwner, FilePath);
            audioClipLoadOperationCallback = () =>
            {
                GeneratedAudioClip = AudioClipLoadOperation.Result.AudioClip;
                generatedClipData = null;
                // A TrimEnd of 0 means no end was set yet, so the full clip length becomes the
                // end.
                if (TrimEnd == 0 && GeneratedAudioClip != null)
                {
                    SetTrimEnd(GeneratedAudioClip.length);
                }
            };
            AudioClipLoadOperation.OnFinished += audioClipLoadOperationCallback;
            return AudioClipLoadOperation;
        }

        public AudioClipLoadResult GenerateAudioClip()
        {
            var result = CustomSongsLoader.CreateAudioClipFromFile(FilePath);
            GeneratedAudioClip = result.AudioClip;

            generatedClipData = null;

            // A pending async load is handed this result instead, with its handler detached first
            // so it does not assign the clip a second time.
            if (AudioClipLoadOperation != null)
            {
                AudioClipLoadOperation.OnFinished -= audioClipLoadOperationCallback;
                AudioClipLoadOperation.FinishWithResult(result);
            }

            if (TrimEnd == 0 && GeneratedAudioClip != null)
            {
                SetTrimEnd(GeneratedAudioClip.length);
            }
            return result;
        }

        public AudioClipLoadResult GenerateStreamedClip()
        {
            // Loads the file again with the flag set to true and stores only StreamedClip;
            // GeneratedAudioClip, the trims and the sample cache are left as they are.
            var result = CustomSongsLoader.CreateAudioClipFromFile(FilePath, true);
            StreamedClip = result.AudioClip;
            return result;
        }

        public float[] GetClipData()
        {
            if (generatedClipData == null)
            {
                // Samples times channels, because GetData fills interleaved frames; for example,
                // 441000 samples in stereo gives 882000 floats.
                generatedClipData = new float[GeneratedAudioClip.samples * GeneratedAudioClip.channels];
                GeneratedAudioClip.GetData(generatedClipData, 0);
            }
            return generatedClipData;
        }

        /// <summary>
        /// Negative arguments mean use the stored trims. The analyzer's offset is shifted by
        /// trimStart measured in beats and wrapped to [0,1). Example: 120 BPM gives a 0.5 s beat,
        /// so a trimStart of 1.25 s is 2.5 beats, and a detected offset of 0.3 becomes (0.3 + 2.5)
        /// % 1 = 0.8.
        /// </summary>
        public void DetectBPM(float trimStart = -1, float trimEnd = -1)
        {
            if (trimStart < 0)
                trimStart = TrimStart;
            if (trimEnd < 0)
                trimEnd = TrimEnd;

            var detector = new BeatAnalyzer();
            var result = detector.Analyze(GeneratedAudioClip, GetClipData(), trimStart, trimEnd);

            DetectedBpm = result.DetectedBPM;

            var beatLength = 1f / ((result.DetectedBPM / 60));
            DetectedNormalizedOffset = (result.DetectedNormalizedOffset + (trimStart / beatLength)) % 1f;
        }

        /// <summary>
        /// Builds a clip holding the trimmed region, cut to the length
        /// BeatSystem.BpmLimitedClipLength returns, and generates the full clip synchronously first
        /// if needed. If that load fails, it returns null and leaves the outputs at null and zero.
        /// </summary>
        public AudioClip CreateBpmLimitedClip(out float[] audioData, out float bpm, out float normalizedOffset)
        {
            audioData = null;
            bpm = 0;
            normalizedOffset = 0;

            if (GeneratedAudioClip == null)
            {
                if (!GenerateAudioClip().Success)
                {
                    return null;
                }
            }

            var fullClip = GeneratedAudioClip;
            float customClipLength = BeatSystem.BpmLimitedClipLength(TrimEnd - TrimStart, BPM, fullClip.length - TrimStart);
            // Seconds are mapped to samples through the clip's own samples-to-length ratio; for
            // example, 441000 samples over 10 s with a 4 s result gives 176400 samples.
            int customClipSamples = Mathf.RoundToInt(fullClip.samples * (customClipLength / fullClip.length));

            int copyStartSample = Mathf.RoundToInt(fullClip.samples * (TrimStart / fullClip.length));

            float[] copiedData = new float[customClipSamples * fullClip.channels];
            int position = 0;
            fullClip.GetData(copiedData, copyStartSample);
            // The reader callback hands out copiedData in successive chunks starting at position,
            // and the position callback lets Unity move that cursor, so the clip plays from the
            // copied buffer.
            var clip = AudioClip.Create(fullClip.name, customClipSamples, fullClip.channels, fullClip.frequency, false, data =>
            {
                int count = Mathf.Min(data.Length, copiedData.Length - position);
                Array.Copy(copiedData, position, data, 0, count);
                position += count;
            }, (newPosition) =>
            {
                position = newPosition;
            });

            clip.LoadAudioData();

            audioData = copiedData;

            var bps = BPM / 60;
            bpm = BPM;
            // Shifts the offset so it is counted from the trim start, the opposite direction to
            // DetectBPM. Offset 0.2 at 120 BPM (2 beats per second) with TrimStart 1.25 s gives
            // Repeat(0.2 - 2.5, 1) = 0.7.
            normalizedOffset = Mathf.Repeat(NormalizedBeatOffset - TrimStart * bps, 1f);

            Debug.Log($"Create bpm limited clip, Total offset: {NormalizedBeatOffset:0.00}  Trimmed offset: {normalizedOffset:0.00}");

            return clip;
        }

        public void SetBPM(float bpm)
        {
            BPM = bpm;
            OnBpmChanged?.Invoke();
        }

        public void SetDetectedBPM(float bpm)
        {
            DetectedBpm = bpm;
        }

        public void SetNormalizedBeatOffset(float normalizedBeatOffset)
        {
            NormalizedBeatOffset = normalizedBeatOffset;
        }

        public void SetDetectedNormalizedBeatOffset(float normalizedBeatOffset)
        {
            DetectedNormalizedOffset = normalizedBeatOffset;
        }

        public void SetTrimStart(float trimStart)
        {
            TrimStart = trimStart;
        }

        public void SetTrimEnd(float trimEnd)
        {
            TrimEnd = trimEnd;
        }

        /// <summary>
        /// Frees the decoded clip, the streamed clip and the sample cache; StreamedClip is released
        /// too but does not count toward the returned flag.
        /// </summary>
        public ClearDataResult ClearGeneratedData()
        {
            var clearedAnyData = generatedClipData != null || GeneratedAudioClip != null;

            generatedClipData = null;

            if (GeneratedAudioClip != null)
            {
                GeneratedAudioClip.UnloadAudioData();
                UnityEngine.Object.Destroy(GeneratedAudioClip);
                GeneratedAudioClip = null;
            }
            if (StreamedClip != null)
            {
                StreamedClip.UnloadAudioData();
                UnityEngine.Object.Destroy(StreamedClip);
                StreamedClip = null;
            }

            return new ClearDataResult(clearedAnyData);
        }

        public class ClearDataResult
        {
            public bool ClearedAnyLargeData { get; }

            public ClearDataResult(bool clearedAnyLargeData)
            {
                ClearedAnyLargeData = clearedAnyLargeData;
            }
        }
    }
}
