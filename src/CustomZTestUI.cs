using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// Gives its graphic a material of its own whose UI depth test uses the chosen comparison, since
/// all UI graphics share one material by default.
/// </summary>
public class CustomZTestUI : MonoBehaviour
{
    private static readonly int ZTestModeId = Shader.PropertyToID("unity_GUIZTestMode");

    public CompareFunction comparison;

    private void Start()
    {
        var graphic = GetComponent<Graphic>();
        var material = new Material(graphic.materialForRendering);
        material.SetInt(ZTestModeId, (int)comparison);
        graphic.material = material;
    }
}
