using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class WorldSpaceOverlayUI : MonoBehaviour {
    /// <summary>
    /// Runs once and includes inactive children. Graphics added after Start keep normal depth
    /// testing.
    /// </summary>
    private void Start() {
        // Disable ZTest for all UI Graphics
        Graphic[] graphics = GetComponentsInChildren<Graphic>(true);
        foreach (var graphic in graphics) {
            // You have to use custom script, since Unity uses single material for all UI elements
            var zTestData = graphic.gameObject.AddComponent<CustomZTestUI>();
            // With depth testing disabled, each graphic draws over scene geometry regardless of
            // its distance.
            zTestData.comparison = CompareFunction.Disabled;
        }
    }
}
