/*
 * Plays background music through two AudioSources, the serialized one and a clone made in Awake,
 * and crossfades between them with DOTween. Play fades the current source out over musicFadeTime.
 * After a delay it switches to the other source and fades that one in, so the two overlap for
 * crossFadeDuration. Each source has at most one fade tween on record, and a new fade kills the
 * old one so two tweens never drive the same volume.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using static DG.Tweening.DOTweenModuleAudio;

namespace MibeNo.Audio
{
	public class MusicPlayer : MonoBehaviour
	{
		[SerializeField] private AudioSource audioSource;
		[SerializeField] private float musicFadeTime = 1.5f;
		[SerializeField] private float crossFadeDuration = 0.75f;

		private AudioSource secondAudioSource;
		private AudioSource currentlyUsedAudioSource;

		private Dictionary<AudioSource, Tween> fadeTweens = new();

		private float originalVolume;
		private Tween crossfadeDelayTween;

		public float MusicFadeTime => musicFadeTime;
		/// <summary>
		/// True only during the delay before the next source starts fading in. IsActive treats a
		/// null tween as inactive.
		/// </summary>
		public bool Fading => crossfadeDelayTween.IsActive();
		public AudioSource AudioSource => currentlyUsedAudioSource;
		private AudioSource OtherAudioSource => currentlyUsedAudioSource == audioSource ? secondAudioSource : audioSource;
		/// <summary>
		/// With the defaults of 1.5 and 0.75, the fade-in starts 0.75 s into the fade-out.
		/// </summary>
		private float CrossfadeStartDelay => musicFadeTime - crossFadeDuration;

		private void Awake()
		{
			audioSource.playOnAwake = false;
			audioSource.Stop();
			originalVolume = audioSource.volume;

			// The clone copies the source's settings. It starts silent and is only heard once
			// FadeIn raises it to originalVolume.
			secondAudioSource = Instantiate(audioSource, audioSource.transform.parent);
			secondAudioSource.volume = 0f;

			currentlyUsedAudioSource = audioSource;
		}

		public void Play(AudioClip audioClip)
		{
			// Cancels a fade-in still pending from an earlier call, so only the newest clip
			// starts.
			crossfadeDelayTween?.Kill();

			if (currentlyUsedAudioSource.isPlaying)
			{
				// Captured here because currentlyUsedAudioSource only changes when FadeIn runs.
				AudioSource otherAudioSource = OtherAudioSource;
				FadeOut(currentlyUsedAudioSource);
				// The false argument makes the delay run on scaled time.
				crossfadeDelayTween = DOVirtual.DelayedCall(CrossfadeStartDelay, () => FadeIn(otherAudioSource, audioClip), false);
			}
			else
			{
				// Restores full volume in case an earlier fade left this source at 0.
				currentlyUsedAudioSource.volume = originalVolume;
				currentlyUsedAudioSource.clip = audioClip;
				currentlyUsedAudioSource.Play();
			}
		}

		private void FadeOut(AudioSource audioSource)
		{
			GetFadeTween(audioSource)?.Kill();
			Tween tween = audioSource.DOFade(0f, musicFadeTime).OnComplete(() => audioSource.Stop());
			SetFadeTween(audioSource, tween);
		}

		private void FadeIn(AudioSource audioSource, AudioClip audioClip)
		{
			audioSource.clip = audioClip;
			audioSource.Play();
			// The active source switches only here, once the new clip actually starts.
			currentlyUsedAudioSource = audioSource;
			GetFadeTween(audioSource)?.Kill();
			Tween tween = audioSource.DOFade(originalVolume, musicFadeTime);
			SetFadeTween(audioSource, tween);
		}

		private Tween GetFadeTween(AudioSource audioSource)
		{
			if (!fadeTweens.ContainsKey(audioSource))
			{
				return null;
			}

			return fadeTweens[audioSource];
		}

		private void SetFadeTween(AudioSource audioSource, Tween tween)
		{
			if (fadeTweens.ContainsKey(audioSource))
			{
				fadeTweens[audioSource] = tween;
			}
			else
			{
				fadeTweens.Add(audioSource, tween);
			}
		}
	}
}
