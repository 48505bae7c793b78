/*
 * Connects a UI Slider to a VolumeControl. Moving the slider writes its normalized 0 to 1 value
 * into the setting and raises OnChanged, and releasing the left pointer plays an optional check
 * clip through the given mixer group. Start adds the listener before it loads the stored volume,
 * so the first assignment also goes through that listener.
 */
using System;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace MibeNo.Audio
{
	[RequireComponent(typeof(Slider))]
	public class AudioSlider : MonoBehaviour
	{
		[SerializeField] private VolumeControl volumeSetting;
		[SerializeField] private AudioClip volumeCheckClip;
		[SerializeField] private AudioMixerGroup volumeCheckClipMixerGroup;

		private Slider slider;

		public VolumeControl VolumeControl => volumeSetting;
		public Action<float> OnChanged { get; set; }

		private void Awake()
		{
			slider = GetComponent<Slider>();
		}

		private void Start()
		{
			// normalizedValue is used instead of the raw value x, so the setting gets 0 to 1
			// whatever the slider's min and max are.
			slider.onValueChanged.AddListener(x =>
			{
				volumeSetting.SetVolume(slider.normalizedValue);
				OnChanged?.Invoke(slider.normalizedValue);
			});

			PointerEvents pointerEvents = transform.AddComponent<PointerEvents>();
			pointerEvents.OnLeftUp += TryPlayCheckSound;

			slider.normalizedValue = volumeSetting.GetVolume();
		}

		public void SetValue(float volume)
		{
			slider.normalizedValue = volume;
			volumeSetting.SetVolume(volume);
			OnChanged?.Invoke(volume);
		}

		public void Refresh()
		{
			// Assigning normalizedValue fires onValueChanged when the value differs, which writes
			// it back to the setting and raises OnChanged.
			slider.normalizedValue = volumeSetting.GetVolume();
		}

		private void TryPlayCheckSound()
		{
			if (volumeCheckClip == null)
			{
				return;
			}

			AudioUtils.PlayOneShot(volumeCheckClip, 1f, 1f, volumeCheckClipMixerGroup);
		}
	}
}
