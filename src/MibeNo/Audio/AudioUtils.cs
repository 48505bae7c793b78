/*
 * Creates a throwaway GameObject with a configured AudioSource for each sound and starts it either
 * now or at a scheduled DSP time. It then attaches an AudioOneShotContext that destroys the object
 * when playback ends. The returned context lets the caller pause, stop or wait for completion.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace MibeNo.Audio
{
	public static class AudioUtils
	{
		public static AudioOneShotContext PlayOneShot(AudioClip audioClip, float volume, float pitch, AudioMixerGroup mixerGroup, int priority = 128, bool looped = false, float startTime = 0f)
		{
			if (audioClip == null)
			{
				return null;
			}

			AudioSource player = new GameObject($"AudioSource - {audioClip.name}").AddComponent<AudioSource>();
			// DontSaveInEditor keeps one-shots created in edit mode out of the saved scene.
			player.hideFlags = HideFlags.DontSaveInEditor;
			// The rolloff curve is a constant 1 over the range 0 to 1.
			player.SetCustomCurve(AudioSourceCurveType.CustomRolloff, AnimationCurve.Constant(0f, 1f, 1f));
			player.outputAudioMixerGroup = mixerGroup;
			player.volume = volume;
			player.pitch = pitch;
			player.priority = priority;
			player.clip = audioClip;
			player.loop = looped;
			player.time = startTime;
			player.Play();

			AudioOneShotContext oneShotContext = player.gameObject.AddComponent<AudioOneShotContext>();
			// An immediate sound is given a ScheduledTime of 0.
			oneShotContext.Init(player, 0);

			return oneShotContext;
		}

		/// <summary>
		/// time is an absolute audio DSP time, as AudioSource.PlayScheduled expects. audioClip must
		/// not be null, because its name is read first.
		/// </summary>
		public static AudioOneShotContext PlayOneShotScheduled(AudioClip audioClip, float volume, float pitch, AudioMixerGroup mixerGroup, int priority, double time, bool looped = false, float startTime = 0f)
		{

			AudioSource player = new GameObject($"AudioSource - {audioClip.name}").AddComponent<AudioSource>();
			player.hideFlags = HideFlags.DontSaveInEditor;
			player.SetCustomCurve(AudioSourceCurveType.CustomRolloff, AnimationCurve.Constant(0f, 1f, 1f));
			player.outputAudioMixerGroup = mixerGroup;
			player.volume = volume;
			player.pitch = pitch;
			player.priority = priority;
			player.clip = audioClip;
			player.loop = looped;
			player.time = startTime;
			player.PlayScheduled(time);

			AudioOneShotContext oneShotContext = player.gameObject.AddComponent<AudioOneShotContext>();
			// The scheduled time is stored so that Unpause can push it later by the length of a
			// pause.
			oneShotContext.Init(player, time);

			return oneShotContext;
		}

		/// <summary>
		/// Derives the playback position from the sample counter, e.g. 88200 samples of a 44100 Hz
		/// clip gives 2 s. The source must have a clip.
		/// </summary>
		public static float GetTimeFromSamples(this AudioSource audioSource) => (float)audioSource.timeSamples / audioSource.clip.frequency;
	}
}
