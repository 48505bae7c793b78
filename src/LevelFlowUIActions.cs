/*
 * Exposes a parameterless method that shows the gameplay UI's reporters camera-flash overlay.
 */
using UnityEngine;

public class LevelFlowUIActions : MonoBehaviour
{
    public void ShowReportersCameraFlash()
    {
        GameplayManager gameplayManager = Singleton<GameplayManager>.GetInstance();
        gameplayManager.GameplayUI.ReportersFlashOverlay.Show();
    }
}
