using Unity.VisualScripting;
using UnityEngine;
using Cinemachine;
using Utility;
using Utility.Events;

public class CameraShakeListener : MonoBehaviour
{
    [SerializeField] CinemachineImpulseSource impulseSource;
    [SerializeField] Vector2Event cameraShakeEvent;

    /// <summary>
    /// Subscribed once and never unsubscribed here, so the event keeps a reference to this
    /// listener.
    /// </summary>
    void Start()
    {
        cameraShakeEvent.OnEventRaised += OnCameraShake;
    }

    private void OnCameraShake(Vector2 shake)
    {
        // The impulse is scaled by the global screenshake setting, so a setting of zero turns the
        // shake off.
        impulseSource.GenerateImpulseWithVelocity(shake * GlobalSettings.ScreenshakeIntensity);
    }
}
