/*
 * Maps a normalized volume onto an exposed AudioMixer parameter in decibels along a logarithmic
 * curve, and back again. SetVolume scales, converts and writes the parameter, then notifies
 * listeners with the unscaled value; GetVolume reads the parameter and reverses both steps.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace MibeNo.Audio
{
    [CreateAssetMenu(menuName = "Audio/VolumeSetting")]
    public class VolumeControl : ScriptableObject
    {
        [field: SerializeField]
        public AudioMixerGroup AudioMixerGroup { get; private set; }
        [SerializeField]
        private string volumeParameter = "Volume";
        [SerializeField]
        private float minDecibels = -80f;
        [SerializeField]
        private float maxDecibels;
        [SerializeField]
        private float volumeScale = 1;

        public AudioMixer AudioMixer => AudioMixerGroup.audioMixer;
        public System.Action<float> OnChanged { get; set; }

        public void SetVolume(float volume)
        {
            AudioMixer.SetFloat(volumeParameter, NormalizedVolumeToDecibels(volume * volumeScale));

            OnChanged?.Invoke(volume);
        }

        public float GetVolume()
        {
            return DecibelsToNormalizedVolume(GetFloat(volumeParameter)) / volumeScale;
        }

        private float NormalizedVolumeToDecibels(float volume)
        {
            // Log base 100 plus 1 maps 1 to 1, 0.1 to 0.5, and 0.01 or less to 0; on a -80 to 0 dB
            // range those become 0, -40 and -80 dB. Values above 1 extrapolate past maxDecibels
            // because the lerp is unclamped.
            float exponentialVolume = Mathf.Approximately(volume, 0) ? 0 : Mathf.Max(0, Mathf.Log(volume, 100) + 1);

            return Mathf.LerpUnclamped(minDecibels, maxDecibels, exponentialVolume);
        }

        private float DecibelsToNormalizedVolume(float decibels)
        {
            float exponentialVolume = (decibels - minDecibels) / (maxDecibels - minDecibels);

            if (Mathf.Approximately(exponentialVolume, 0))
            {
                return 0;
            }

            // This inverts the curve: -40 dB on a -80 to 0 range gives 0.5, and 100 to the power
            // -0.5 is 0.1.
            return Mathf.Pow(100, exponentialVolume - 1);
        }

        private float GetFloat(string parameterName)
        {
            AudioMixer.GetFloat(parameterName, out var value);

            return value;
        }
    }
}
