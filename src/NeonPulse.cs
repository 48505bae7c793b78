/*
 * Drives a mesh's emission colour from a shared pulse. Pulse sets the flash colour. Every
 * LateUpdate eases the colour back to config.DimColor as PulseEventGenerator's progress runs from
 * 0 to 1 on an OutCubic curve. The flash colour is itself a blend from DimColor toward FlashColor
 * by GlobalSettings.FlashingIntensity, so an intensity of 0 gives no flash.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class NeonPulse : MonoBehaviour
{
    [SerializeField]
    private MapEdgeNeonConfig config;
    private ProPixelizerMaterial material;
    [SerializeField, HideInInspector]
    private bool initialized;
    private Material instantiatedMaterial;

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        if (material == null)
        {
            // Renderer.material returns a per-object copy, which OnDestroy destroys because the
            // renderer does not.
            instantiatedMaterial = GetComponent<MeshRenderer>().material;
            material = new ProPixelizerMaterial(instantiatedMaterial);
        }
        if (!initialized)
        {
            initialized = true;
        }
    }

    private void LateUpdate()
    {
        if(config == null)
        {
            return;
        }
        Init();
        var d = DOVirtual.EasedValue(0, 1, Singleton<PulseEventGenerator>.GetInstance().GetPulseProgress(), Ease.OutCubic);
        material.SetEmissionColor(Color.Lerp(EvaluateFlashColor(), config.DimColor, d));
    }

    private void OnDestroy()
    {
        if(instantiatedMaterial != null)
        {
            Destroy(instantiatedMaterial);
        }
    }

    public void Pulse()
    {
        Init();
        if (config == null)
        {
            return;
        }
        material.SetEmissionColor(EvaluateFlashColor());
    }

    private Color EvaluateFlashColor() =>
        Color.Lerp(config.DimColor, config.FlashColor, GlobalSettings.FlashingIntensity);
}
