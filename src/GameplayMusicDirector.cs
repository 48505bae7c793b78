using System.Collections.Generic;
using System.Linq;
using EnemySequencesSystem;
using MibeNo;
using UnityEngine;
using ValvaZa.DiscoSamurai.Racing;

/// <summary>
/// Picks the music for the levels of one play session and starts it on the music controller.
/// A custom song set for the session replaces a level's own music only on levels that were
/// already completed; the first run of a level always plays its own song.
/// </summary>
public class GameplayMusicDirector : MonoBehaviour
{
    private SegmentedSong customSong;

    private MusicController MusicController => GameManager.Instance.RhythmContext.MusicController;

    public void SetCustomSong(SegmentedSong song)
    {
        customSong = song;
    }

    /// <summary>
    /// Plays the level's song, or the custom song when it applies. The same song already playing
    /// carries on unless restart is set.
    /// </summary>
    public void StartSong(Level level, SegmentedSong song, bool restart = false, FadeableSegmentedSongPlayer.SongStartConfig startConfig = null)
    {
        SegmentedSong songToPlay = UsesCustomSong(level) ? customSong : song;
        if (songToPlay == null)
        {
            Debug.LogWarning($"No song to play for level {(level != null ? level.name : "<none>")}");
            return;
        }

        MusicController.PlaySegmentedSong(songToPlay, restart, startConfig);
    }

    /// <summary>
    /// Casual levels play their own override or the shared casual song; custom songs are for
    /// combat and never replace it.
    /// </summary>
    public void StartCasualSong(CasualLevel level)
    {
        SegmentedSong song = level.SongOverride != null ? level.SongOverride : GameManager.Instance.CasualLevelsSong;
        MusicController.PlaySegmentedSong(song);
    }

    /// <summary>
    /// A boss phase song. With the level's own music, the boss actions follow the clips through
    /// clipActions. With a custom song the clips are unknown, so the action sets are dealt out
    /// in random order from the next beat on (or from the start when the custom song restarts).
    /// </summary>
    public void StartBossSong(Level level, SegmentedSong song, bool restartCustomSong, Dictionary<AudioClip, EnemyActionDefinition[]> clipActions,
        FadeableSegmentedSongPlayer.SongStartConfig startConfig)
    {
        if (UsesCustomSong(level))
        {
            int startBeat = restartCustomSong ? 0 : NextBeat();
            MusicController.PlaySegmentedSong(customSong, restartCustomSong, startConfig, CreateCustomActionsMapper(clipActions, startBeat));
            return;
        }

        MusicController.SegmentedSongPlayer.SetActionMappings(clipActions);
        MusicController.PlaySegmentedSong(song, false, startConfig);
    }

    /// <summary>
    /// Called when the boss leaves its shielded phase and attacks to the music again at
    /// timedEvent; the first action is asked for the beat after it.
    /// </summary>
    public void ConfigureBossSongOnBossStartAttacking(Level level, TimedEvent timedEvent, Dictionary<AudioClip, EnemyActionDefinition[]> clipActions)
    {
        if (UsesCustomSong(level))
        {
            MusicController.SegmentedSongPlayer.SetCustomActionsMapper(CreateCustomActionsMapper(clipActions, timedEvent.Beat + 1));
            return;
        }

        MusicController.SegmentedSongPlayer.SetActionMappings(clipActions);
    }

    /// <summary>
    /// The race starts its music itself, on the beat its obstacles begin. The chapter song is
    /// played with the race's default start (intro and segment picking); a custom song with the
    /// plain start. Either way the song restarts.
    /// </summary>
    public RaceSongConfig CreateRaceSongConfig(Level level)
    {
        bool useCustomSong = UsesCustomSong(level);
        SegmentedSong song = useCustomSong ? customSong : level.Chapter.Song;

        return new RaceSongConfig(song, (defaultSongConfig, customSongConfig) =>
        {
            MusicController.PlaySegmentedSong(song, true, useCustomSong ? customSongConfig : defaultSongConfig);
            return new RacePlaySongResult(song, useCustomSong);
        });
    }

    private bool UsesCustomSong(Level level)
    {
        return customSong != null && level != null && level.Completed;
    }

    private int NextBeat()
    {
        TimedEvent nextEvent = GameManager.Instance.RhythmContext.TimedEventsQueue.NextEvent;
        return nextEvent != null ? nextEvent.Beat : 0;
    }

    private static BossFightCustomMusicActionMapper CreateCustomActionsMapper(Dictionary<AudioClip, EnemyActionDefinition[]> clipActions, int startBeat)
    {
        return new BossFightCustomMusicActionMapper(clipActions.Values.Where(x => x != null && x.Length > 0), startBeat);
    }
}
