/*
 * Sits in front of a plain SongPlayer and a fadeable segmented player. usingSegmentedSong decides
 * which player receives fade, pause, pitch and stop calls. Starting either kind stops or fades out
 * the other. Pause, Unpause, PitchOut and ResetPitch read one DSP time from SmoothDSP, but the
 * plain player takes it only for Pause.
 */
using System;
using UnityEngine;
using MibeNo;

public class MusicController : MonoBehaviour
{
    public SongPlayer SongPlayer => songPlayer;
    public FadeableSegmentedSongPlayer SegmentedSongPlayer => segmentedSongPlayer;

    [SerializeField]
    private SongPlayer songPlayer;
    [SerializeField]
    private FadeableSegmentedSongPlayer segmentedSongPlayer;

    /// <summary>
    /// Set by PlaySong and PlaySegmentedSong; decides which player the control methods below reach.
    /// </summary>
    public bool usingSegmentedSong;

    public void PlaySong(Song song)
    {
        usingSegmentedSong = false;
        segmentedSongPlayer.Stop();
        SongPlayer.PlaySong(song);
    }

    public void PlaySegmentedSong(SegmentedSong song, bool restart = false, FadeableSegmentedSongPlayer.SongStartConfig config = null, SegmentedSongPlayer.ICustomActionsMapper customActionMapper = null)
    {
        // When the same segmented song is active, restart is false and no outro is scheduled, it
        // keeps playing and only its custom actions mapper is replaced, even with null.
        if (usingSegmentedSong == true && restart == false && segmentedSongPlayer.CurrentSong == song && segmentedSongPlayer.OutroScheduled == false)
        {
            segmentedSongPlayer.SetCustomActionsMapper(customActionMapper);
            return;
        }
        usingSegmentedSong = true;
        // The plain player fades over half a second while the segmented song starts straight away.
        SongPlayer.FadeOut(0.5f);
        segmentedSongPlayer.StartSong(song, config, customActionMapper);
    }

    public void SetMusicMode(MusicMode musicMode) => segmentedSongPlayer.SetMusicMode(musicMode);

    public void ClearPickNextSegmentOverride(Func<SegmentedSong.Segment, SegmentedSong.Segment> pickNextSongSegment)
    {
        segmentedSongPlayer.ClearPickNextSegmentOverride(pickNextSongSegment);
    }

    public void FadeOut(float fadeDuration = 1)
    {
        if (usingSegmentedSong == true)
        {
            segmentedSongPlayer.FadeOut(fadeDuration);
        }
        else
        {
            SongPlayer.FadeOut(fadeDuration);
        }
    }

    public void Pause()
    {
        var dspTime = SmoothDSP.CalculateCurrentDSPTime();
        if (usingSegmentedSong == true)
        {
            segmentedSongPlayer.Pause(dspTime);
        }
        else
        {
            SongPlayer.Pause(dspTime);
        }
    }

    public void Unpause()
    {
        var dspTime = SmoothDSP.CalculateCurrentDSPTime();
        if (usingSegmentedSong == true)
        {
            segmentedSongPlayer.Unpause(dspTime);
        }
        else
        {
            SongPlayer.Unpause();
        }
    }

    public void Stop()
    {
        // Stop acts only in segmented mode; a plain song keeps playing.
        if (usingSegmentedSong == true)
        {
            segmentedSongPlayer.Stop();
        }
    }

    public void PitchOut()
    {
        var dspTime = SmoothDSP.CalculateCurrentDSPTime();
        if (usingSegmentedSong == true)
        {
            segmentedSongPlayer.PitchOut(dspTime);
        }
        else
        {
            SongPlayer.PitchOut();
        }
    }

    public void ResetPitch()
    {
        var dspTime = SmoothDSP.CalculateCurrentDSPTime();
        if (usingSegmentedSong == true)
        {
            segmentedSongPlayer.ResetPitch(dspTime);
        }
        else
        {
            SongPlayer.ResetPitch();
        }
    }
}
