/*
 * Tracks one playing AudioSource on its own GameObject and destroys that object once playback has
 * ended, raising OnFinished first. Pause and Unpause keep a Paused flag that holds off the end
 * check. Init must run before the first Update, because Update reads AudioSource.
 */
using System;
using UnityEngine;

namespace MibeNo.Audio
{
	/// <summary>
	/// ExecuteAlways lets Update run in edit mode too, which is why Destroy uses DestroyImmediate
	/// when the application is not playing.
	/// </summary>
	[ExecuteAlways]
	[RequireComponent(typeof(AudioSource))]
	public class AudioOneShotContext : MonoBehaviour
	{
		public AudioSource AudioSource { get; private set; }
		public event Action OnFinished;
		public double ScheduledTime { get; private set; }
		public bool Paused { get; private set; }
		private float pauseTime;

		private void Update()
		{
			if (!Paused && !AudioSource.isPlaying && AudioSource.time == 0)
			{
				Destroy();
			}
		}

		private void Destroy()
		{
			OnFinished?.Invoke();

			if (Application.isPlaying)
				Destroy(gameObject);
			else
				DestroyImmediate(gameObject);
		}

		public void Init(AudioSource audioSource, double scheduledTime)
		{
			AudioSource = audioSource;
			ScheduledTime = scheduledTime;
		}
		public void Pause()
		{
			if (Paused)
			{
				return;
			}
			
			Paused = true;
			pauseTime = Time.unscaledTime;
			AudioSource.Pause();
		}

		public void Unpause()
		{
			if (!Paused)
			{
				return;
			}
			
			Paused = false;
			// Moves the scheduled start later by the paused time, e.g. scheduled at 10, paused at
			// unscaled time 4 and resumed at 6 gives 12.
			ScheduledTime += Time.unscaledTime - pauseTime;
			AudioSource.SetScheduledStartTime(ScheduledTime);
			AudioSource.UnPause();
		}

		public void Stop()
		{
			Paused = false;
			
			if (AudioSource != null)
			{
				AudioSource.Stop();
			}
		}
	}
}
