/*
 * Tests that songs made of fixed-length segments play one after another on the audio DSP clock,
 * and that sound effects freeze and resume with a time context. BuildMusicController wires the
 * rhythm context, the beat queues, the song players and the music controller on an inactive root
 * and only then activates it. NewSong builds songs of 2 s clips, and RunSegments steps frames and
 * reports which sources are heard away from segment edges. Each test reads AudioSettings.dspTime
 * before it starts playback and measures its timings from that point.
 */
using System.Collections.Generic;
using System.Linq;
using MibeNo.Audio;
using UnityEngine;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// Music and sound effects on the DSP clock: segmented songs played by the game's music
    /// controller, and sound effects paused with the gameplay clock.
    /// </summary>
    public class MusicPlaybackTests : EngineTest
    {
        /// <summary>
        /// Step length of each engine frame, one sixtieth of a second (about 0.0167 s), so a run
        /// lands within one frame of a target time.
        /// </summary>
        private const float Frame = 1f / 60f;
        /// <summary>
        /// Length of every segment clip; at the song's 120 BPM a beat lasts 0.5 s, so one segment
        /// holds four beats.
        /// </summary>
        private const float SegmentSeconds = 2f;

        /// <summary>
        /// The music part of the game's rhythm context, wired as the scene wires it.
        /// </summary>
        private static MusicController BuildMusicController()
        {
            // The smoothed DSP clock lives on its own object outside the rhythm root, so it is
            // active from the start rather than waiting for the root.
            new GameObject("Smooth DSP").AddComponent<SmoothDSP>();

            var root = new GameObject("Rhythm context");
            // An inactive root defers Awake and OnEnable of every component added to it until the
            // root is activated at the end, so each component starts with its references already
            // set.
            root.SetActive(false);
            var rhythm = root.AddComponent<RythmContext>();
            var beatSystem = root.AddComponent<BeatSystem>();
            var beats = root.AddComponent<TimedEventsQueue>();
            var halfBeats = root.AddComponent<TimedEventsQueue>();
            var generator = root.AddComponent<SongBeatEventsGenerator>();
            // Both event queues take the rhythm context as their time context, so beats and
            // half-beats share one clock.
            Set(beats, "timeContextProvider", new ValueProvider<TimeContext> { Result = rhythm });
            Set(halfBeats, "timeContextProvider", new ValueProvider<TimeContext> { Result = rhythm });
            Set(generator, "beatSystem", beatSystem);
            Set(generator, "timedEventsQueue", beats);
            Set(generator, "halfBeatTimedEventsQueue", halfBeats);
            Set(generator, "rhythmContext", rhythm);
            Set(rhythm, "TimeContext", root.AddComponent<TimeContext>());
            Set(rhythm, "BeatSystem", beatSystem);
            Set(rhythm, "TimedEventsQueue", beats);
            Set(rhythm, "HalfBeatTimedEventsQueue", halfBeats);
            Set(rhythm, "EventsGenerator", generator);
            rhythm.LatencySettings = ScriptableObject.CreateInstance<LatencySettings>();

            var songPlayer = root.AddComponent<SongPlayer>();
            Set(songPlayer, "songAudioSource", root.AddComponent<AudioSource>());
            Set(songPlayer, "rhythmContext", rhythm);

            var segmentedPlayerObject = new GameObject("Segmented song player");
            segmentedPlayerObject.transform.parent = root.transform;
            var template = new GameObject("Audio source template").AddComponent<AudioSource>();
            template.transform.parent = segmentedPlayerObject.transform;
            var segmentedPlayer = segmentedPlayerObject.AddComponent<SegmentedSongPlayer>();
            Set(segmentedPlayer, "audioSourceTemplate", template);
            Set(segmentedPlayer, "rhythmContext", rhythm);
            // The fadeable player wraps the segmented one, and the music controller is given the
            // fadeable player; the tests read CurrentAudioSource through the controller's
            // SegmentedSongPlayer.
            var fadeablePlayer = root.AddComponent<FadeableSegmentedSongPlayer>();
            Set(fadeablePlayer, "segmentedSongPlayer", segmentedPlayer);
            Set(fadeablePlayer, "rhythmContext", rhythm);

            var music = root.AddComponent<MusicController>();
            Set(music, "songPlayer", songPlayer);
            Set(music, "segmentedSongPlayer", fadeablePlayer);
            // The rhythm context and the music controller refer to each other, and both links are
            // set before activation.
            Set(rhythm, "MusicController", music);
            root.SetActive(true);
            // The smoothed clock needs a few frames of samples before it can be read.
            RunFor(0.1f);
            return music;
        }

        /// <summary>
        /// A 120 BPM song of 2 s (4-beat) segments of the given intensities.
        /// </summary>
        private static SegmentedSong NewSong(SegmentedSongPlayMode playMode, params MusicIntensity[] intensities)
        {
            var song = ScriptableObject.CreateInstance<SegmentedSong>();
            // Each segment gets a one-channel clip of SegmentSeconds × Frequency samples, so every
            // clip is exactly 2 s long at that sample rate.
            song.Init(120, 0, null, intensities
                .Select((intensity, i) => new SegmentedSong.Segment(AudioClip.Create($"segment {i}", (int)(SegmentSeconds * Frequency), 1, Frequency, false), intensity))
                .ToArray());
            song.PlayMode = playMode;
            return song;
        }

        /// <summary>
        /// Runs frames for the given number of segments and hands each frame's time since start
        /// (skipping the frames that touch a segment boundary) and the sources heard then.
        /// </summary>
        private static void RunSegments(double start, int segments, System.Action<double, AudioSource[]> onFrame)
        {
            // Runs until the requested number of segments has passed on the DSP clock; five
            // segments means about 10 s of frames.
            while (AudioSettings.dspTime - start < segments * SegmentSeconds)
            {
                EngineLoop.RunFrame(Frame);
                double elapsed = AudioSettings.dspTime - start;
                // Frames within 5 ms of a segment boundary are skipped so the handover between
                // clips is not judged: elapsed 4.003 gives 0.003 and is skipped, while elapsed 3.5
                // gives 1.5 and is checked.
                double inSegment = elapsed % SegmentSeconds;
                if (inSegment > 0.005 && inSegment < SegmentSeconds - 0.005)
                {
                    // Only sources that report playing and whose position has moved past zero
                    // count as heard, searched across every AudioSource in the scene.
                    var heard = Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.time > 0).ToArray();
                    onFrame(elapsed, heard);
                }
            }
        }

        [Fact]
        public void SegmentsOfASongPlayBackToBackInOrder()
        {
            MusicController music = BuildMusicController();
            // As GameManager builds a custom song: ordered segments.
            SegmentedSong song = NewSong(SegmentedSongPlayMode.ForceOrdered, MusicIntensity.Medium, MusicIntensity.Medium, MusicIntensity.Medium);
            double start = AudioSettings.dspTime;

            music.PlaySegmentedSong(song);

            // Five segments of a three-segment song run past its end, so the order must wrap back
            // to the first clip.
            RunSegments(start, 5, (elapsed, heard) =>
            {
                // The first bar starts a little into its clip, so it can be scheduled ahead.
                if (elapsed < 0.1)
                {
                    return;
                }
                // Worked through: at elapsed 6.5 s this is segment 3, which wraps to Segments[0]
                // below, with an expected clip time of 0.5 s.
                int segment = (int)(elapsed / SegmentSeconds);
                // Exactly one source may be heard on each checked frame, so no earlier segment may
                // still be sounding.
                AudioSource source = Assert.Single(heard);
                Assert.Same(source, music.SegmentedSongPlayer.CurrentAudioSource);
                Assert.Same(song.Segments[segment % 3].AudioClip, source.clip);
                Assert.Equal(elapsed - segment * SegmentSeconds, source.time, 3);
            });
        }

        [Theory]
        [InlineData(MusicMode.Idle, new[] { MusicIntensity.Low })]
        [InlineData(MusicMode.LightCombat, new[] { MusicIntensity.Low, MusicIntensity.Medium })]
        [InlineData(MusicMode.IntensiveCombat, new[] { MusicIntensity.Medium, MusicIntensity.High })]
        public void MusicModePicksSegmentsOfItsIntensities(MusicMode mode, MusicIntensity[] expected)
        {
            MusicController music = BuildMusicController();
            // One segment of each intensity in Default play mode, so which segments play is left
            // to the music mode rather than forced in order.
            SegmentedSong song = NewSong(SegmentedSongPlayMode.Default, MusicIntensity.Low, MusicIntensity.Medium, MusicIntensity.High);
            music.SetMusicMode(MusicMode.Idle);
            double start = AudioSettings.dspTime;
            music.PlaySegmentedSong(song);

            // The mode changes while the first segment plays; the next one, 2 s away, is picked again.
            music.SetMusicMode(mode);
            var heardIntensities = new HashSet<MusicIntensity>();
            RunSegments(start, 6, (elapsed, heard) =>
            {
                // The first segment's frames are left out because that segment was chosen under
                // Idle and would add Low to every set.
                if (elapsed > SegmentSeconds)
                {
                    heardIntensities.Add(song.Segments.Single(s => s.AudioClip == Assert.Single(heard).clip).Intensity);
                }
            });

            // The heard set is compared as a sorted sequence, so every expected intensity must
            // come up in the five later segments and no other intensity may.
            Assert.Equal(expected, heardIntensities.OrderBy(x => x));
        }

        private static SoundEffect NewSoundEffect(string name, params SoundEffect[] nested)
        {
            var soundEffect = ScriptableObject.CreateInstance<SoundEffect>();
            // One clip of Frequency samples, so each sound effect clip lasts 1 s; the expected
            // playback times below stay under that length.
            Set(soundEffect, "possibleClips", new[] { AudioClip.Create(name, Frequency, 1, Frequency, false) });
            Set(soundEffect, "additionalSoundEffects", nested);
            return soundEffect;
        }

        [Fact]
        public void SoundEffectsPauseAndResumeWithTheTimeContext()
        {
            // As ElectricFloorManager sets up its scheduler on the level's time context.
            var level = new GameObject("Electric floor");
            var timeContext = level.AddComponent<TimeContext>();
            var scheduler = level.AddComponent<SoundEffectsScheduler>();
            scheduler.Init(timeContext);
            EngineLoop.RunFrame(Frame);

            double start = AudioSettings.dspTime;
            // The nested crackle effect gives this play two sources, which the length check below
            // relies on.
            SoundEffect.PlayData now = scheduler.Play(NewSoundEffect("hum", NewSoundEffect("crackle")));
            // Scheduled 0.5 s after start, later than the pause taken at about 0.2 s, so this
            // sound has not begun when the clock stops.
            SoundEffect.PlayData later = scheduler.Play(NewSoundEffect("spark"), 1, scheduledTime: start + 0.5);
            AudioSource[] nowSources = now.GetAllAudioSources();
            Assert.Equal(2, nowSources.Length);
            RunFor(0.2f);
            double pausedAt = AudioSettings.dspTime - start;

            timeContext.Pause();
            RunFor(1f);

            Assert.All(nowSources, s => Assert.False(s.isPlaying));
            // While paused, each source's position stays frozen at the moment of the pause, to
            // three decimals.
            Assert.All(nowSources, s => Assert.Equal(pausedAt, s.time, 3));
            Assert.False(later.AudioSource.isPlaying);

            // The pause length is taken before unpausing, so it covers only the time the context
            // was stopped.
            double pauseLength = AudioSettings.dspTime - start - pausedAt;
            timeContext.Unpause();
            RunFor(0.5f);

            // The sounds go on from where they were; the scheduled one starts later by the pause.
            double playedAfter = AudioSettings.dspTime - start - pauseLength;
            // Worked through: a pause at 0.2 s lasting 1 s, then 0.5 s more, gives 1.7 s elapsed
            // and playedAfter 0.7 s; the scheduled sound then reads 0.2 s.
            Assert.All(nowSources, s => Assert.Equal(playedAfter, s.time, 3));
            Assert.Equal(playedAfter - 0.5, later.AudioSource.time, 3);
        }
    }
}
