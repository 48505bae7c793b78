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
    /// Subscribed once and unsubscribed on destroy, so the event does not keep a reference to
    /// this listener.
    /// </summary>
    void Start()
    {
        cameraShakeEvent.OnEventRaised += OnCameraShake;
    }

    void OnDestroy()
    {
        cameraShakeEvent.OnEventRaised -= OnCameraShake;
    }

    private void OnCameraShake(Vector2 shake)
    {
        // The impulse is scaled by the global screenshake setting, so a setting of zero turns the
        // shake off.
        impulseSource.GenerateImpulseWithVelocity(shake * GlobalSettings.ScreenshakeIntensity);
    }
}
