/*
 * Recycles AudioSource clones of one template. GetFreeAudioSource reuses a returned source when
 * there is one and otherwise instantiates a new clone under the template's parent.
 * ReturnAudioSource resets a source and adds it back to the free list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class AudioSourcesPool
{
    private readonly AudioSource audioSourceTemplate;

    private readonly List<AudioSource> freeSources = new List<AudioSource>();

    public AudioSourcesPool(AudioSource audioSourceTemplate)
    {
        this.audioSourceTemplate = audioSourceTemplate;
    }

    public AudioSource GetFreeAudioSource()
    {
        AudioSource source = freeSources.FirstOrDefault();
        if (source == null)
        {
            source = UnityEngine.Object.Instantiate(audioSourceTemplate, audioSourceTemplate.transform.parent);
        }
        else
        {
            freeSources.Remove(source);
        }

        return source;
    }

    public void ReturnAudioSource(AudioSource audioSource)
    {
        if (audioSource == null)
        {
            return;
        }

        // Kills the source's DOTween tweens without completing them before it is stopped, so a
        // running fade cannot change the source after it is handed out again.
        audioSource.DOKill(false);
        audioSource.Stop();
        audioSource.clip = null;
        audioSource.time = 0;
        freeSources.Add(audioSource);
    }
}
