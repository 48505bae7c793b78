using System.Linq;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// CalibrationCalculator fed as the calibration steps feed it: every beat's time as it is
    /// queued (GameBasedCalibrationStep) and every tap's time at the start of its frame, 20 taps.
    /// The steps store the resulting offset, negated, as the latency (CalibrationScreen).
    /// </summary>
    public class CalibrationTests
    {
        private const double FirstBeat = 10.25;
        private const double SecondsPerBeat = 0.5;
        // Taps land on frame starts, so the same offsets recur; 1/64 s keeps them exact.
        private const double FrameTime = 1.0 / 64;

        private static CalibrationCalculator Session(params (int beat, double offset)[] taps)
        {
            var calculator = new CalibrationCalculator();
            for (int beat = 0; beat < 24; beat++)
            {
                calculator.RegisterBeatTime(FirstBeat + beat * SecondsPerBeat);
            }
            foreach (var (beat, offset) in taps)
            {
                calculator.RegisterInputTime(FirstBeat + beat * SecondsPerBeat + offset);
            }
            return calculator;
        }

        [Fact]
        public void TheOffsetIsTheMeanTapOffsetWithoutTheWarmUpAndStrayTaps()
        {
            double[] frames = { 13, 13, 13, 2, 3, 2, 2, 3, 2, 2, 13, 2, 3, 2, 2, 3, 2, 2, 3, 2 };
            CalibrationCalculator calculator = Session(frames.Select((f, beat) => (beat, f * FrameTime)).ToArray());

            CalibrationCalculator.CalculationResult result = calculator.CalculateRequiredOffset();

            // The first three taps warm up; the one 13 frames late at beat 10 is a stray press.
            double[] kept = frames.Skip(3).Where(f => f != 13).ToArray();
            Assert.True(result.Success);
            Assert.Equal(kept.Length, result.IndividualOffsets.Count);
            Assert.Equal(kept.Average() * FrameTime, result.Offset, 5);
        }

        [Theory]
        [InlineData(true, 0, 1, 2, 3)]
        [InlineData(false, 0, 1, 2)]
        [InlineData(false, 0, 1, 2, 2)]
        public void FourTapsOnDistinctBeatsAreNeeded(bool success, params int[] tappedBeats)
        {
            CalibrationCalculator calculator = Session(tappedBeats.Select((beat, i) => (beat, 0.02 + i * 0.01)).ToArray());

            CalibrationCalculator.CalculationResult result = calculator.CalculateRequiredOffset();

            Assert.Equal(success, result.Success);
            Assert.Equal(success ? 0.05f : 0f, result.Offset, 5);
        }
    }
}
