/*
 * Plays one sound effect and keeps the handle of the current playback so that it can be faded or
 * stopped later. Fading in and fading out use tweens on each audio source. Stopping drops the
 * handle, which lets the next Play start fresh, and destroying the object stops any playback that
 * is still running.
 */
using DG.Tweening;
using MibeNo.Audio;
using UnityEngine;
using UnityEngine.Audio;

public class LevelSound : MonoBehaviour
{
    [SerializeField] private SoundEffect sound;
    
    [Space]
    [SerializeField] private float defaultFadeInDuration = 0.5f;
    [SerializeField] private float defaultFadeOutDuration = 0.5f;

    /// <summary>
    /// Handle for the current playback. It is null before the first Play and again after Stop.
    /// </summary>
    private SoundEffect.PlayData playData;

    private void OnDestroy()
    {
        Stop();
    }

    public void Play()
    {
        // A playback that is still running is left as it is, so repeated calls never stack copies
        // of the sound.
        if (playData != null && !playData.Finished)
            return;

        playData = sound.Play();
    }

    public void PlayWithFadeIn()
    {
        PlayWithFadeIn(defaultFadeInDuration);
    }

    public void PlayWithFadeIn(float fadeInDuration)
    {
        Play();
        if (playData == null)
            return;

        foreach (AudioSource source in playData.GetAllAudioSources())
        {
            // Each source is set silent and then tweened back to the volume it had, so the fade
            // ends at that source's own level.
            float cachedVolume = source.volume;
            source.volume = 0;

            source.DOFade(cachedVolume, fadeInDuration);
        }
    }

    public void FadeOut()
    {
        FadeOut(defaultFadeOutDuration);
    }

    public void FadeOut(float fadeOutDuration)
    {
        if (playData == null)
            return;

        foreach (AudioSource source in playData.GetAllAudioSources())
        {
            // One tween runs per source, so Stop can be called several times. Only the first call
            // does anything, because Stop clears the handle.
            source.DOFade(0, fadeOutDuration).OnComplete(() =>
            {
                Stop();
            });
        }
    }

    public void Stop()
    {
        if (playData != null)
        {
            playData.Stop();
            playData = null;
        }
    }
}
