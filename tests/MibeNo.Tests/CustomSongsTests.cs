using System;
using System.IO;
using System.Linq;
using BeatAnalysis;
using UnityEngine;
using ValvaZa.CustomSongs;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// A player's own song: loaded from a file on disk, kept across restarts and cut into the
    /// segments a level plays.
    /// </summary>
    public class CustomSongsTests : EngineTest
    {
        private class CoroutineOwner : MonoBehaviour
        {
        }

        /// <summary>
        /// A different value on almost every frame and channel, so copied samples can be told apart.
        /// </summary>
        private static float Pattern(int frame, int channel) => ((frame * 7919L + channel * 104729L) % 2000 - 1000) / 1250f;

        private static CustomSongData NewSong(string path, float bpm, float offset, float trimStart, float trimEnd)
        {
            return new CustomSongData(path, Path.GetFileName(path), bpm, offset, trimStart, trimEnd, 1, bpm, offset);
        }

        [Fact]
        public void SongWithUnknownTempoLoadsFromItsFileAndIsAnalysed()
        {
            string path = WriteWav("clicks.wav", 12f, Clicks(120f));
            // As MusicSelectionUI.Open treats a registered song whose tempo is not known (0) yet.
            var song = new CustomSongData(path, "clicks.wav", 0, 0, 0, 0, 1, 0, 0);
            AudioClipLoadOp op = song.GenerateAudioClipAsync(new GameObject("Game manager").AddComponent<CoroutineOwner>());
            op.OnFinished += () =>
            {
                if (op.Result.Success)
                {
                    var analysisResult = new BeatAnalyzer().Analyze(song.GeneratedAudioClip, song.GetClipData());
                    song.SetBPM(analysisResult.DetectedBPM);
                    song.SetDetectedBPM(analysisResult.DetectedBPM);
                    song.SetNormalizedBeatOffset(analysisResult.DetectedNormalizedOffset);
                    song.SetDetectedNormalizedBeatOffset(analysisResult.DetectedNormalizedOffset);
                }
            };
            RunFor(0.1f);

            Assert.True(op.Finished);
            Assert.True(op.Result.Success);
            AudioClip clip = song.GeneratedAudioClip;
            Assert.Same(op.Result.AudioClip, clip);
            Assert.Equal((Channels, Frequency, 12 * Frequency), (clip.channels, clip.frequency, clip.samples));
            Assert.Equal(12f, clip.length, 3);
            // An untrimmed song ends where its clip ends.
            Assert.Equal(clip.length, song.TrimEnd);
            Assert.InRange(song.BPM, 119.5f, 120.5f);
            Assert.Equal(song.BPM, song.DetectedBpm);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("These are the lyrics, not the song.")]
        public void MissingOrNonAudioFileFailsToLoad(string content)
        {
            string path = Path.Combine(DataPath, "song.wav");
            if (content != null)
            {
                Directory.CreateDirectory(DataPath);
                File.WriteAllText(path, content);
            }
            var song = NewSong(path, 120, 0, 0, 0);

            AudioClipLoadOp op = song.GenerateAudioClipAsync(new GameObject("Game manager").AddComponent<CoroutineOwner>());
            RunFor(0.1f);

            Assert.True(op.Finished);
            Assert.False(op.Result.Success);
            Assert.Equal(AudioClipLoadFailureReason.Undefined, op.Result.FailureReason);
            Assert.Null(song.GeneratedAudioClip);
            Assert.Equal(0, song.TrimEnd);
            // Starting a level with it gives no clip, so the level keeps its own music.
            Assert.Null(song.CreateBpmLimitedClip(out float[] data, out _, out _));
            Assert.Null(data);
        }

        [Fact]
        public void RegisteredSongsKeepTheirSettingsAcrossARestart()
        {
            string kept = WriteWav("kept.wav", 1f, Pattern);
            string removed = WriteWav("removed.wav", 1f, Pattern);
            var manager = new CustomSongsManager();
            manager.RegisterSong(new CustomSongData(kept, "kept.wav", 128, 0.25f, 1.5f, 9f, 0.8f, 127.5f, 0.2f));
            manager.RegisterSong(NewSong(removed, 100, 0, 0, 1));

            // As GameManager saves and, on the next start, loads the registered songs.
            PlayerPrefs.SetString("RegisteredCustomSongs", manager.SaveAsJson());
            PlayerPrefs.Save();
            File.Delete(removed);
            var restarted = new CustomSongsManager();
            restarted.LoadFromJson(PlayerPrefs.GetString("RegisteredCustomSongs"));

            // A song whose file is gone is dropped.
            CustomSongData song = Assert.Single(restarted.Songs);
            Assert.Equal((kept, "kept.wav"), (song.FilePath, song.Name));
            Assert.Equal((128f, 0.25f, 1.5f, 9f, 0.8f, 127.5f, 0.2f),
                (song.BPM, song.NormalizedBeatOffset, song.TrimStart, song.TrimEnd, song.VolumeScale, song.DetectedBpm, song.DetectedNormalizedOffset));
        }

        /// <summary>
        /// Builds the level's song as GameManager.StartChapterCoro does for a custom song.
        /// </summary>
        private static SegmentedSong BuildLevelSong(CustomSongData customSong)
        {
            var song = ScriptableObject.CreateInstance<SegmentedSong>();
            var clip = customSong.CreateBpmLimitedClip(out var clipSamples, out var bpm, out var beatsOffset);
            var splitSegments = new ClipSplitter().Split(clip, clipSamples, bpm, 8f);
            var beatOffset = BeatSystem.DenormalizeBeatOffset(beatsOffset, bpm);
            song.Init(bpm, beatOffset, null, splitSegments.Select(x => new SegmentedSong.Segment(x, MusicIntensity.Medium)).ToArray());
            song.PlayMode = SegmentedSongPlayMode.ForceOrdered;
            return song;
        }

        private static void AssertSamplesFrom(AudioClip source, float startSeconds, AudioClip segment)
        {
            var expected = new float[segment.samples * segment.channels];
            source.GetData(expected, Mathf.RoundToInt(startSeconds * source.frequency));
            var actual = new float[expected.Length];
            segment.GetData(actual, 0);
            Assert.Equal(expected, actual);
        }

        [Fact]
        public void TrimmedSongIsCutToWholeBeatsAndSplitIntoSegmentsOfTheSourceSamples()
        {
            // 128 BPM: a beat is 0.46875 s. The trim keeps 18 s from 1 s on: 38.4 beats, cut to 38.
            var customSong = NewSong(WriteWav("song.wav", 20f, Pattern), 128, 0.25f, 1f, 19f);

            SegmentedSong song = BuildLevelSong(customSong);

            // At most 8 s a segment is 17 beats (7.96875 s): 17 + 17 + 4 beats.
            Assert.Equal(128f, song.BPM);
            Assert.Equal(new[] { 17.0, 17.0, 4.0 }, song.Segments.Select(s => Math.Round(s.AudioClip.length / 0.46875, 2)).ToArray());
            for (int i = 0; i < 3; i++)
            {
                AssertSamplesFrom(customSong.GeneratedAudioClip, 1f + i * 7.96875f, song.Segments[i].AudioClip);
            }
            // The first beat (0.25 of a beat after the file starts) falls 0.0546875 s after the
            // 1 s trim; the offset follows it onto the trimmed clip.
            Assert.Equal(0.0546875f, song.BeatOffset, 4);
        }

        [Fact]
        public void SongShorterThanASegmentRoundedPastItsEndStaysInsideItsAudio()
        {
            // 100 BPM: 3.5 s is 5.83 beats, which rounds to 6 (3.6 s), past the audio's end.
            var customSong = NewSong(WriteWav("short.wav", 3.5f, Pattern), 100, 0, 0, 0);

            SegmentedSong song = BuildLevelSong(customSong);

            SegmentedSong.Segment segment = Assert.Single(song.Segments);
            Assert.Equal(3 * Frequency, segment.AudioClip.samples);
            AssertSamplesFrom(customSong.GeneratedAudioClip, 0, segment.AudioClip);
        }
    }
}
