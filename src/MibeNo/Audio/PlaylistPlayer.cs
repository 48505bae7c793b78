/*
 * Keeps a MusicPlayer supplied from a clip array. Each frame it checks whether the current source
 * has stopped or is within MusicFadeTime of its end. If so, and no crossfade is already pending,
 * it starts the next clip so it fades in while the old one fades out.
 */
using System.Linq;
using NaughtyAttributes;
using Utility;
using UnityEngine;

namespace MibeNo.Audio
{
	public class PlaylistPlayer : MonoBehaviour
	{
		[SerializeField] private MusicPlayer player;
		[SerializeField] private AudioClip[] playlist;
		[SerializeField] [ReadOnly] private AudioClip currentClip;

		private void Update()
		{
			if (playlist.Length == 0)
			{
				return;
			}

			AudioSource audioSource = player.AudioSource;

			// The clip length is only read while the source is playing. Example: a 180 s clip with
			// a 1.5 s fade time triggers the next track at 178.5 s.
			if (!audioSource.isPlaying || (audioSource.clip.length - audioSource.time) < player.MusicFadeTime)
			{
				// Fading covers the delay before the switch, while AudioSource still points at the
				// ending source that would otherwise trigger again every frame.
				if (!player.Fading)
				{
					PlayNextTrack();
				}
			}
		}

		[Button("Next track", EButtonEnableMode.Playmode)]
		public void PlayNextTrack()
		{
			PlayClip(playlist.GetNextItemLooped(currentClip));
		}

		private void PlayClip(AudioClip audioClip)
		{
			player.Play(audioClip);
			currentClip = audioClip;
		}

		public void PlayPlaylist(AudioClip[] playlist)
		{
			this.playlist = playlist;
			// The array must hold at least one clip, because First throws on an empty sequence.
			PlayClip(playlist.First());
		}
	}

}
