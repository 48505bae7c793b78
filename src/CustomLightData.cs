/*
 * Registers a per-light exposure with the forward renderer. Awake builds a
 * ForwardLights.CustomLightData for the attached Light, Start adds it to the shared
 * ForwardLights.customLightDatas keyed by that Light, and OnDestroy removes it. Update copies
 * Exposure into it every frame, so edits made in the inspector take effect while playing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering.Universal.Internal;

[RequireComponent(typeof(Light))]
public class CustomLightData : MonoBehaviour
{
    [field:SerializeField] public float Exposure { get; private set; }

    private Light light;
    private ForwardLights.CustomLightData customLightData;
    
    private void Awake()
    {
        light = GetComponent<Light>();
        customLightData = new ForwardLights.CustomLightData()
        {
            exposure = Exposure
        };
    }

    private void Start()
    {
        ForwardLights.customLightDatas.Add(light, customLightData);
    }

    private void OnDestroy()
    {
        ForwardLights.customLightDatas.Remove(light);
    }

    private void Update()
    {
        customLightData.exposure = Exposure;
    }
    
    public void SetExposure(float value)
    {
        Exposure = value;
        customLightData.exposure = Exposure;
    }
}
