using System;
using BeatAnalysis;
using UnityEngine;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// The tempo and beat-offset detection that runs when a player adds a song of their own
    /// (SongSelectionPopup), fed a synthetic click track.
    /// </summary>
    public class BeatAnalysisTests
    {
        private const float Bpm = 128f;
        private const float Seconds = 20f;
        private const int Frequency = 44100;
        private const int Channels = 2;
        private const float BeatDuration = 60f / Bpm;

        /// <summary>
        /// Stereo clip of short decaying 1 kHz clicks, one per beat, the first at firstClick
        /// seconds.
        /// </summary>
        private static AudioClip CreateClickTrack(float firstClick)
        {
            int frames = Mathf.RoundToInt(Seconds * Frequency);
            float[] data = new float[frames * Channels];
            int clickFrames = Frequency * 30 / 1000;
            for (float clickTime = firstClick; clickTime < Seconds; clickTime += BeatDuration)
            {
                int start = Mathf.RoundToInt(clickTime * Frequency);
                for (int i = 0; i < clickFrames && start + i < frames; i++)
                {
                    float t = (float)i / Frequency;
                    float sample = 0.8f * Mathf.Exp(-t / 0.005f) * Mathf.Sin(2 * Mathf.PI * 1000f * t);
                    for (int c = 0; c < Channels; c++)
                    {
                        data[(start + i) * Channels + c] = sample;
                    }
                }
            }

            AudioClip clip = AudioClip.Create("clicks", frames, Channels, Frequency, false);
            clip.SetData(data, 0);
            return clip;
        }

        private static BeatAnalyzer.AnalysisResult Analyze(AudioClip clip)
        {
            // As SongSelectionPopup analyses a newly added song: the whole clip, no trim.
            return new BeatAnalyzer().Analyze(clip, null, -1, -1);
        }

        /// <summary>
        /// The STFT of a song (512-sample windows, 100-sample hop), whether it fits in one slice or
        /// is cut into several.
        /// </summary>
        [Theory]
        [InlineData(48510)]   // 1.1 s, shorter than one 51200-sample slice
        [InlineData(882000)]  // 20 s, cut into slices
        public void EveryWholeWindowOfTheSongGivesOneFrameWhateverItsLength(int samples)
        {
            // The bands the analysis of a newly added song uses.
            var result = new ComplexDimensionCalculator().Calculate(new float[samples], Frequency, BeatAnalyzer.CreateDefaultConfig().FrequencyRanges, null);

            Assert.Equal((samples - 512) / 100 + 1, result.CalculatedStationaritiesPerFreqRange[0].stationarities.Length);
        }

        [Fact]
        public void DetectsTempoAndFollowsAHalfBeatShiftOfTheClicks()
        {
            BeatAnalyzer.AnalysisResult onBeat = Analyze(CreateClickTrack(0.1f));
            BeatAnalyzer.AnalysisResult shifted = Analyze(CreateClickTrack(0.1f + BeatDuration / 2));

            Assert.InRange(onBeat.DetectedBPM, Bpm - 0.5f, Bpm + 0.5f);
            Assert.InRange(shifted.DetectedBPM, Bpm - 0.5f, Bpm + 0.5f);

            // The offset is a fraction of a beat, so the shift is compared modulo 1.
            float offsetShift = Mathf.Repeat(shifted.DetectedNormalizedOffset - onBeat.DetectedNormalizedOffset, 1f);
            Assert.InRange(offsetShift, 0.45f, 0.55f);
        }
    }
}
