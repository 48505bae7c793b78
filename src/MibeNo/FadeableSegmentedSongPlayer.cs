/*
 * Wraps a SegmentedSongPlayer and two clones of it, so that a new song can start on another player
 * while the previous one fades out. StartSong fades or stops the current player and unbinds it
 * from the rhythm context. It then starts the song on the next player from the array, which
 * becomes current. Playback controls and mapping setters are sent to all three players, so each
 * stays configured whichever one becomes current. Song queries and the no-argument ScheduleOutro
 * read only the current player.
 */
using System.Collections.Generic;
using System.Linq;
using Utility;
using UnityEngine;

namespace MibeNo
{
    public class FadeableSegmentedSongPlayer : MonoBehaviour
    {
        [SerializeField] private SegmentedSongPlayer segmentedSongPlayer;
        [SerializeField] private RythmContext rhythmContext;

        private SegmentedSongPlayer[] segmentedSongPlayerCopies;
        private SegmentedSongPlayer currentPlayer;
        private SegmentedSongPlayer[] Players;

        /// <summary>
        /// These three read currentPlayer without a null check; only CurrentAudioSource uses ?.
        /// here.
        /// </summary>
        public SegmentedSong CurrentSong => currentPlayer.CurrentSong;
        public int ScheduledBeats => currentPlayer.ScheduledBeats;
        public bool OutroScheduled => currentPlayer.OutroScheduled;
        public AudioSource CurrentAudioSource => currentPlayer?.CurrentAudioSource;



        private void Awake()
        {
            // The clones go under the same parent as the original player.
            segmentedSongPlayerCopies = new SegmentedSongPlayer[]
            {
                Instantiate(segmentedSongPlayer, segmentedSongPlayer.transform.parent),
                Instantiate(segmentedSongPlayer, segmentedSongPlayer.transform.parent)
            };

            // Order is original first, then the two clones; GetUnusedSongPlayer cycles through
            // this order.
            Players = new[] { segmentedSongPlayer }.Concat(segmentedSongPlayerCopies).ToArray();

            currentPlayer = segmentedSongPlayer;
        }

        public void StartSong(SegmentedSong song, SongStartConfig songStartConfig = null, SegmentedSongPlayer.ICustomActionsMapper customActionsMapper = null)
        {
            // This is true when the config, its FadeConfig or FadeConfig.Enabled is null.
            bool fadeCurrent = songStartConfig?.FadeConfig?.Enabled != false;      // True if the fade is not explicitly disabled.
            bool muteCurrent = songStartConfig?.FadeConfig?.MuteCurrent ?? true;   // Mute unless explicitly disabled.

            if (currentPlayer != null)
            {
                if (muteCurrent)
                {
                    if (fadeCurrent)
                    {
                        // The fade length defaults to 1 s. The start delay is StartDspTime minus
                        // the frame-start DSP time, for example 12.5 − 12.0 = 0.5 s, so the fade
                        // begins as the new song starts. With no StartDspTime, the nullable
                        // subtraction gives null and the delay is 0.
                        currentPlayer.FadeOut(songStartConfig?.FadeConfig?.Duration ?? 1.0f,
                            fadeStartDelay: (float)(songStartConfig?.StartDspTime - SmoothDSP.ValueOnFrameStart ?? 0.0));
                    }
                    else
                    {
                        currentPlayer.Stop();
                    }
                }

                // In any case, unbind rythm context.
                currentPlayer.UnbindRhythmContext();
            }

            // The new player takes over as current and is bound to the shared rhythmContext
            // through its StartSong call.
            currentPlayer = GetUnusedSongPlayer();
            // A fresh config is built for the inner player. Enabled takes the resolved fadeCurrent
            // value, Duration is passed through even when null, and MuteCurrent is not forwarded.
            currentPlayer.StartSong(song, rhythmContext, new SegmentedSongPlayer.SongStartConfig
            {
                FadeConfig = songStartConfig?.FadeConfig == null ? null : new SegmentedSongPlayer.FadeConfig
                {
                    Enabled = fadeCurrent,
                    Duration = songStartConfig.FadeConfig.Duration
                },
                StartDspTime = songStartConfig?.StartDspTime,
                StartWithIntro = songStartConfig?.StartWithIntro,
                PickNextSegmentOverride = songStartConfig?.PickNextSegmentOverride,
                Muted = songStartConfig?.Muted,
            }, customActionsMapper);
        }

        public void Stop()
        {
            System.Array.ForEach(Players, player => player.Stop());
        }

        public void Pause(double currentDspTime)
        {
            System.Array.ForEach(Players, player => player.Pause(currentDspTime));
        }

        public void Unpause(double currentDspTime)
        {
            System.Array.ForEach(Players, player => player.Unpause(currentDspTime));
        }

        public void PitchOut(double currentDspTime)
        {
            System.Array.ForEach(Players, player => player.PitchOut(currentDspTime));
        }

        public void ResetPitch(double currentDspTime)
        {
            System.Array.ForEach(Players, player => player.ResetPitch(currentDspTime));
        }

        public void FadeOut(float fadeDuration)
        {
            System.Array.ForEach(Players, player => player.FadeOut(fadeDuration, 0f));
        }

        /// <summary>
        /// Only the current player schedules here, and its return value is passed straight back.
        /// The overload with a DSP time sends the time to all players.
        /// </summary>
        public double ScheduleOutro()
        {
            return currentPlayer.ScheduleOutro();
        }

        public void ScheduleOutro(double dspTime)
        {
            System.Array.ForEach(Players, player=> player.ScheduleOutro(dspTime));
        }

        public void SetMusicMode(MusicMode musicMode)
        {
            System.Array.ForEach(Players, player => player.SetMusicMode(musicMode));
        }

        /// <summary>
        /// Forwards the given function to every player's ClearPickNextSegmentOverride.
        /// </summary>
        public void ClearPickNextSegmentOverride(System.Func<SegmentedSong.Segment, SegmentedSong.Segment> pickNextSongSegment)
        {
            System.Array.ForEach(Players, player => player.ClearPickNextSegmentOverride(pickNextSongSegment));
        }

        public EnemySequencesSystem.EnemyActionDefinition GetActionForBeat(int beat)
        {
            return currentPlayer.GetActionForBeat(beat);
        }

        private SegmentedSongPlayer GetUnusedSongPlayer()
        {
            return Players.GetNextItemLooped(currentPlayer);
        }

        public void SetActionMappings(Dictionary<AudioClip, EnemySequencesSystem.EnemyActionDefinition[]> clipActionMappings)
        {
            System.Array.ForEach(Players, player => player.SetActionsMappings(clipActionMappings));
        }

        public void SetCustomActionsMapper(SegmentedSongPlayer.ICustomActionsMapper customActionsMapper)
        {
            System.Array.ForEach(Players, player => player.SetCustomActionsMapper(customActionsMapper));
        }

        public class SongStartConfig
        {
            public FadeConfig FadeConfig { get; set; }
            public double? StartDspTime { get; set; }
            public System.Func<SegmentedSong.Segment, SegmentedSong.Segment> PickNextSegmentOverride { get; set; }
            public bool? StartWithIntro { get; set; }
            public bool? Muted { get; set; }
        }

        public class FadeConfig
        {
            public bool? Enabled { get; set; }
            public float? Duration { get; set; }
            public bool? MuteCurrent { get; set; }
        }
    }
}
