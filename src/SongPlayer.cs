/*
 * Plays songs through one audio source while keeping a rhythm context in step with DSP time. The
 * source starts muted and its inspector volume serves as the default target. Each start or unpause
 * schedules playback half a second after the current DSP time, starting at clip position plus 0.5
 * s. Clip time zero therefore lines up with the DSP timestamp given to the rhythm context. Volume
 * and pitch changes run as DOTween tweens.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class SongPlayer : MonoBehaviour
{
    [SerializeField] AudioSource songAudioSource;
    public AudioSource AudioSource => songAudioSource;
    public Song CurrentSong { get; private set; }

    [SerializeField] RythmContext rhythmContext;

    public event Action onSongChanged;
    float originalVolume;
    Tween pitchTween;

    void Awake()
    {
        // The inspector volume is kept as the default fade target before the source is muted.
        originalVolume = songAudioSource.volume;
        songAudioSource.volume = 0;
    }

    public void PlaySong(Song song)
    {
        PlaySong(song, originalVolume);
    }

    public void PlaySong(Song song, float volume)
    {
        CurrentSong = song;
        // One DSP timestamp is shared by the rhythm context and the scheduled start.
        var currentDspTime = SmoothDSP.CalculateCurrentDSPTime();

        songAudioSource.Stop();
        songAudioSource.clip = song.AudioClip;
        rhythmContext.NotifySongStarted(song.BPM, song.Offset, currentDspTime);

        songAudioSource.DOKill(false);
        // Fades out on unscaled time, then after 0.5 s fades up to the target volume over 0.3 s.
        songAudioSource.DOFade(0, 0.3f).SetEase(Ease.InOutSine).SetUpdate(true);

        songAudioSource.Stop();
        DOVirtual.DelayedCall(0.5f, () =>
        {
            songAudioSource.DOKill(false);
            songAudioSource.DOFade(volume, 0.3f).SetEase(Ease.InOutSine).SetUpdate(true);
        });
        // Starting 0.5 s into the clip at DSP time plus 0.5 maps clip time 0 to currentDspTime.
        songAudioSource.time = 0.5f;
        songAudioSource.PlayScheduled(currentDspTime + 0.5f);

        onSongChanged?.Invoke();
    }

    public void Pause(double currentDspTime)
    {
        rhythmContext.Pause(currentDspTime);
        AudioSource.Stop();
    }

    public void Unpause()
    {
        var currentDspTime = SmoothDSP.CalculateCurrentDSPTime();
        var time = rhythmContext.Unpause(currentDspTime);
        // The returned time wraps into the clip length and gets the same 0.5 s lead, so 65 on a 60
        // s clip resumes at 5.5 s.
        AudioSource.time = (float)(time % AudioSource.clip.length) +
            0.5f;
        AudioSource.PlayScheduled(currentDspTime + 0.5f);
    }

    public void FadeOut(float time)
    {
        songAudioSource.DOKill(false);
        songAudioSource.DOFade(0, time).SetEase(Ease.InOutSine);
    }

    public void PitchOut()
    {
        if (pitchTween.IsActive())
        {
            pitchTween.Kill();
        }

        // Pitch falls to 0 over one second; ResetPitch kills that tween and restores 1.
        pitchTween = songAudioSource.DOPitch(0f, 1).SetEase(Ease.InSine);
    }

    public void ResetPitch()
    {
        if (pitchTween.IsActive())
        {
            pitchTween.Kill();
        }

        songAudioSource.pitch = 1f;
    }
}
