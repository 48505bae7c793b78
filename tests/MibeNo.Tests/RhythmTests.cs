using System;
using System.Collections.Generic;
using MibeNo.Host;
using UnityEngine;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// Base of the tests that need the rhythm: the scene's SmoothDSP and RythmContext with its queues,
    /// triggering, beat actions, beat system, events generator and music, built by the host's scene
    /// builder, and the errors the game logs meanwhile.
    /// </summary>
    public abstract class RhythmSceneTest : EngineTest
    {
        protected const float Frame = 1f / 60f;
        /// <summary>
        /// A root object, inactive until its serialized fields are set.
        /// </summary>
        protected static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// The rhythm context of the main scene, awake and started, with no song playing.
        /// </summary>
        protected static RythmContext BuildRhythmContext()
        {
            GameObject smoothDsp = Inactive("SmoothDSP");
            smoothDsp.AddComponent<SmoothDSP>();

            GameObject go = Inactive("RythmContext");
            RythmContext context = SceneBuilder.BuildRhythmContext(go, ScriptableObject.CreateInstance<LatencySettings>());

            smoothDsp.SetActive(true);
            go.SetActive(true);
            EngineLoop.RunFrame(Frame);
            return context;
        }

        /// <summary>
        /// Starts a 120 bpm song now, as the song players do (NotifySongStarted with the song's audio
        /// start); its first beat comes 0.25 s later.
        /// </summary>
        protected static RythmContext StartSong()
        {
            RythmContext rhythm = BuildRhythmContext();
            rhythm.NotifySongStarted(120f, 0.25f, SmoothDSP.ValueOnFrameStart);
            return rhythm;
        }

        /// <summary>
        /// Runs frames until the game clock at frame start reads the given time.
        /// </summary>
        protected static void RunUntil(RythmContext rhythm, double time)
        {
            while (rhythm.TimeContext.TimeAtFrameStart + Frame < time)
            {
                EngineLoop.RunFrame(Frame);
            }
            EngineLoop.RunFrame((float)(time - rhythm.TimeContext.TimeAtFrameStart));
        }
    }

    /// <summary>
    /// Player inputs against the beat windows (BeatActionsManager on the game's queue, triggering and
    /// time context, called as TimeWindowManager.ScheduleIfOnBeat calls it) and the pause of the game
    /// clock.
    /// </summary>
    public class RhythmTests : RhythmSceneTest
    {
        [Fact]
        public void AnInputInTheWindowRunsItsActionAtTheBeatAndTakesTheBeat()
        {
            RythmContext rhythm = StartSong();
            double beat = rhythm.TimedEventsQueue.NextEvent.TimeRange.TargetTime;
            double? ranAt = null;

            RunUntil(rhythm, beat - 0.05);
            ScheduleResult input = rhythm.BeatActionsManager.ScheduleAction("LightAttack", _ => ranAt = rhythm.TimeContext.TimeAtFrameStart);
            Assert.True(input.Success);
            Assert.Null(ranAt);

            RunFor(0.1f);
            Assert.InRange(ranAt.Value, beat, beat + Frame);
            Assert.True(rhythm.BeatActionsManager.BeatOccupiedBy("LightAttack"));

            // Still inside the beat's window, but the beat is taken.
            ScheduleResult second = rhythm.BeatActionsManager.ScheduleAction("Kick", _ => throw new InvalidOperationException());
            Assert.False(second.Success);
            RunFor(0.5f);
            Assert.Empty(Errors);
        }

        /// <summary>
        /// As the calibration room's context: awake with the scene, switched off at start, and on
        /// again when calibration opens and starts its song in that frame.
        /// </summary>
        [Fact]
        public void AContextSwitchedOnLaterPlacesItsSongsBeatsFromTheCurrentTime()
        {
            RythmContext rhythm = BuildRhythmContext();
            rhythm.gameObject.SetActive(false);
            RunFor(10f);

            rhythm.gameObject.SetActive(true);
            rhythm.NotifySongStarted(120f, 0.25f, SmoothDSP.ValueOnFrameStart);
            EngineLoop.RunFrame(Frame);

            Assert.InRange(rhythm.TimedEventsQueue.NextEvent.TimeRange.TargetTime - rhythm.TimeContext.TimeAtFrameStart, 0, 0.25);
        }

        /// <summary>
        /// The song's window is 0.1 s before and 0.075 s after the beat; after the player lost
        /// health TimeWindowManager passes the recovery window (0.15 s each side by default).
        /// </summary>
        [Theory]
        [InlineData(-0.11, false, false, TimedEvent.Timing.TooEarly)]
        [InlineData(-0.09, false, true, TimedEvent.Timing.InTime)]
        [InlineData(0.07, false, true, TimedEvent.Timing.InTime)]
        [InlineData(0.085, false, false, TimedEvent.Timing.TooLate)]
        [InlineData(-0.14, true, true, TimedEvent.Timing.InTime)]
        [InlineData(0.14, true, true, TimedEvent.Timing.InTime)]
        [InlineData(0.16, true, false, TimedEvent.Timing.TooLate)]
        public void OnlyAnInputInsideTheWindowIsOnBeat(double offset, bool recovery, bool onBeat, TimedEvent.Timing timing)
        {
            RythmContext rhythm = StartSong();
            double beat = rhythm.TimedEventsQueue.NextEvent.TimeRange.TargetTime;
            int runs = 0;

            RunUntil(rhythm, beat + offset);
            ScheduleResult input = rhythm.BeatActionsManager.ScheduleAction("LightAttack", _ => runs++, recovery ? new TimeWindow(0.15f, 0.15f) : null);
            RunFor(0.2f);

            Assert.Equal(onBeat, input.Success);
            Assert.Equal(timing, input.Timing);
            Assert.Equal((float)offset, input.Latency, 3);
            // On or after the beat an accepted input runs at once; before it, it waits.
            Assert.Equal(onBeat && offset >= 0, input.ExecutedInstantly);
            Assert.Equal(onBeat ? 1 : 0, runs);
        }

        [Fact]
        public void TheLatestInputBeforeTheBeatReplacesTheWaitingOneAndHoldsTheBeatUntilTheNextWindow()
        {
            RythmContext rhythm = StartSong();
            double beat = rhythm.TimedEventsQueue.NextEvent.TimeRange.TargetTime;
            var ran = new List<string>();

            RunUntil(rhythm, beat - 0.08);
            rhythm.BeatActionsManager.ScheduleAction("LightAttack", _ => ran.Add("LightAttack"));
            RunUntil(rhythm, beat - 0.03);
            rhythm.BeatActionsManager.ScheduleAction("Kick", _ => ran.Add("Kick"));

            RunUntil(rhythm, beat + 0.3);
            Assert.Equal(new[] { "Kick" }, ran);
            Assert.True(rhythm.BeatActionsManager.BeatOccupiedBy("Kick"));

            // The next beat's window opens 0.1 s before it, half a beat later.
            RunUntil(rhythm, beat + 0.41);
            Assert.False(rhythm.BeatActionsManager.BeatOccupied());
        }

        [Fact]
        public void PausingTheTimeContextHoldsTheGameClockAndTheBeatUntilResumed()
        {
            RythmContext rhythm = StartSong();
            TimedEvent beat = rhythm.TimedEventsQueue.NextEvent;
            double? ranAt = null;

            RunUntil(rhythm, beat.TimeRange.TargetTime - 0.05);
            rhythm.BeatActionsManager.ScheduleAction("LightAttack", _ => ranAt = rhythm.TimeContext.TimeAtFrameStart);
            // As GameplayManager.PauseGameplay does.
            rhythm.TimeContext.Pause();
            double pausedAt = rhythm.TimeContext.TimeAtFrameStart;

            RunFor(1f);
            Assert.Equal(pausedAt, rhythm.TimeContext.TimeAtFrameStart);
            Assert.Equal(0d, rhythm.TimeContext.DeltaTime);
            Assert.False(beat.TargetTimeReached);
            Assert.Null(ranAt);

            rhythm.TimeContext.Unpause();
            RunFor(0.1f);
            Assert.True(beat.TargetTimeReached);
            Assert.InRange(ranAt.Value, beat.TimeRange.TargetTime, beat.TimeRange.TargetTime + Frame);
            Assert.InRange(rhythm.TimeContext.TimeAtFrameStart - pausedAt, 0.09, 0.11);
        }
    }
}
