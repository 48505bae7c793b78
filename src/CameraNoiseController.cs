/*
 * Drives Perlin noise on every registered virtual camera from a shared set of noise sources. Only
 * the source with the highest amplitude counts, and its amplitude is scaled by the global
 * screenshake intensity. Cameras are refreshed every frame and also immediately whenever a source
 * is added or removed. An unregistered camera has its noise zeroed before it is dropped.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;
using Utility;
using Unity.VisualScripting;

public class CameraNoiseController : Singleton<CameraNoiseController>
{
    private class CameraComponents
    {
        public CinemachineBasicMultiChannelPerlin Noise { get; }
        public CinemachineImpulseListener ImpulseListener { get; }

        public CameraComponents(CinemachineBasicMultiChannelPerlin noise, CinemachineImpulseListener impulseListener)
        {
            Noise = noise;
            ImpulseListener = impulseListener;
        }
    }

    /// <summary>
    /// Mutable so callers can change its strength while it is registered; the per-frame Update
    /// picks up the new values.
    /// </summary>
    public class NoiseSource
    {
        public float Amplitude { get; set; }
        public float Frequency { get; set; }

        public NoiseSource(float amplitude, float frequency)
        {
            Amplitude = amplitude;
            Frequency = frequency;
        }
    }

    [SerializeField] private NoiseSettings noiseProfile;

    private Dictionary<CinemachineVirtualCamera, CameraComponents> vCameras = new Dictionary<CinemachineVirtualCamera, CameraComponents>();
    /// <summary>
    /// Sources are keyed by reference, so registering the same instance twice has no effect and a
    /// single Remove clears it.
    /// </summary>
    private HashSet<NoiseSource> noiseSources = new HashSet<NoiseSource>();


    void Update()
    {
        foreach (var camera in vCameras.Keys)
        {
            UpdateCamera(camera);
        }
    }

    public void RegisterNoiseSource(NoiseSource noiseSource)
    {
        noiseSources.Add(noiseSource);
        foreach (var camera in vCameras.Keys)
        {
            UpdateCamera(camera);
        }
    }

    public void UnregisterNoiseSource(NoiseSource noiseSource)
    {
        noiseSources.Remove(noiseSource);
        foreach (var camera in vCameras.Keys)
        {
            UpdateCamera(camera);
        }
    }

    public void RegisterCamera(CinemachineVirtualCamera vCamera)
    {
        // A camera may be registered only once; a second Add with the same key throws.
        var noise = vCamera.AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        var impulseListener = vCamera.GetOrAddComponent<CinemachineImpulseListener>();
        
        vCameras.Add(vCamera, new CameraComponents(noise, impulseListener));
        UpdateCamera(vCamera);
    }

    public void UnregisterCamera(CinemachineVirtualCamera vCamera)
    {
        if (!vCameras.ContainsKey(vCamera))return;
        
        SetCameraNoise(vCamera, 0, 0);
        vCameras.Remove(vCamera);
    }

    private void UpdateCamera(CinemachineVirtualCamera vCamera)
    {
        // Ties keep the first source in set order; e.g. sources (0.5, 2) and (1.2, 0.8) with
        // intensity 0.5 give amplitude 0.6 and frequency 0.8.
        var maxNoise = noiseSources.OrderByDescending(x => x.Amplitude).FirstOrDefault();

        if (maxNoise != null)
        {
            SetCameraNoise(vCamera, maxNoise.Amplitude * GlobalSettings.ScreenshakeIntensity, maxNoise.Frequency);
        }
        else
        {
            SetCameraNoise(vCamera, 0, 0);
        }
    }

    private void SetCameraNoise(CinemachineVirtualCamera vCamera, float amplitude, float frequency)
    {
        var noise = vCameras[vCamera].Noise;
        noise.m_AmplitudeGain = amplitude;
        noise.m_FrequencyGain = frequency;

        // The profile and the cleared impulse secondary noise are reapplied on every update,
        // overriding per-camera settings.
        noise.m_NoiseProfile = noiseProfile;
        
        vCameras[vCamera].ImpulseListener.m_ReactionSettings.m_SecondaryNoise = null;
    }
}
