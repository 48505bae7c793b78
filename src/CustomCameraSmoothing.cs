/*
 * Eases a Cinemachine framing transposer's tracked-object offset toward the vector from the
 * followed point to the focus point, so framing drifts toward the focus over roughly smoothTime
 * seconds instead of snapping.
 */
using Cinemachine;
using UnityEngine;

public class CustomCameraSmoothing : MonoBehaviour
{
    [SerializeField] private CinemachineVirtualCamera virtualCamera;
    [SerializeField] private Transform followedPoint;
    [SerializeField] private Transform cameraFocusPoint;
    [SerializeField] private float smoothTime = 1;

    private CinemachineFramingTransposer transposer;

    private Vector2 currentOffset;
    private Vector2 currentOffsetVelocity;

    private void Awake()
    {
        transposer = virtualCamera.GetCinemachineComponent<CinemachineFramingTransposer>();
    }

    private void Update()
    {
        Vector3 newOffset = cameraFocusPoint.position - followedPoint.position;
        // The Vector3 target converts to Vector2 and loses its z; the next line keeps the
        // transposer's existing z offset.
        currentOffset = Vector2.SmoothDamp(currentOffset, newOffset, ref currentOffsetVelocity, smoothTime);
        transposer.m_TrackedObjectOffset = new Vector3(currentOffset.x, currentOffset.y, transposer.m_TrackedObjectOffset.z);
    }
}
