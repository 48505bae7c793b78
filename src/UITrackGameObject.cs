/*
 * Keeps a UI element over a world-space target by projecting the target's position through the
 * world camera into the UI camera's screen space. The position is recomputed every LateUpdate,
 * after each Cinemachine brain update and after camera snaps on the main camera, so the marker
 * keeps up with camera moves. A set offset can be applied in world space or in the target's own
 * space.
 */
using System.Linq;
using Cinemachine;
using UnityEngine;


public class UITrackGameObject : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private Vector3 worldOffset = Vector3.zero;
    [SerializeField] private Space offsetSpace;

    private Camera uiCamera;
    private Camera worldCamera;
    private RectTransform rectTransform;
    private Canvas canvas;

    private CinemachineBrain worldCameraCinemachineBrain;
    private CameraSnapSRP worldCameraSnapSRP;


    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // With both anchors at zero, anchoredPosition is measured from the parent's bottom-left
        // corner, which matches screen coordinates.
        rectTransform.anchorMin = rectTransform.anchorMax = Vector2.zero;
        worldCamera = Camera.main;
        // Throws if no camera is tagged "UICamera"; Camera.main also needs a camera tagged
        // MainCamera.
        uiCamera = Camera.allCameras.First(x => x.CompareTag("UICamera"));
        canvas = rectTransform.GetComponentInParent<Canvas>();
        worldCameraCinemachineBrain = worldCamera.GetComponent<CinemachineBrain>();
        worldCameraSnapSRP = worldCamera.GetComponent<CameraSnapSRP>();

        CinemachineCore.CameraUpdatedEvent.AddListener(OnCinemachineBrainUpdate);
        CameraSnapSRP.OnCameraSnap += OnCameraSnap;
    }

    private void OnDestroy()
    {
        CinemachineCore.CameraUpdatedEvent.RemoveListener(OnCinemachineBrainUpdate);
        CameraSnapSRP.OnCameraSnap -= OnCameraSnap;
    }

    private void OnCinemachineBrainUpdate(CinemachineBrain brain)
    {
        // Only updates for the main camera's brain, ignoring other brains.
        if (brain == worldCameraCinemachineBrain)
            UpdatePosition();
    }

    private void OnCameraSnap(CameraSnapSRP cameraSnapSRP)
    {
        if (cameraSnapSRP == worldCameraSnapSRP)
            UpdatePosition();
    }

    private void LateUpdate()
    {
        UpdatePosition();
    }

    public void SetTarget(Transform target)
    {
        this.target = target;

        UpdatePosition();
    }

    public void SetWorldOffset(Vector3 offset)
    {
        worldOffset = offset;
        // Setting a new offset through this method always switches the offset back to world space.
        offsetSpace = Space.World;

        UpdatePosition();
    }

    public void SetOffsetSpace(Space space)
    {
        offsetSpace = space;

        UpdatePosition();
    }

    private void UpdatePosition()
    {
        if (target == null)
            return;

        // In the other space the offset is turned by the target's rotation through
        // TransformDirection, which ignores the target's scale.
        var offset = offsetSpace == Space.World ? worldOffset : target.TransformDirection(worldOffset);
        var screenPoint = uiCamera.ViewportToScreenPoint(worldCamera.WorldToViewportPoint(target.position + offset));
        // Converts pixels to canvas units. A screen point of (960, 540) with a scale factor of 2
        // becomes (480, 270).
        screenPoint /= canvas.scaleFactor;
        rectTransform.anchoredPosition = screenPoint;
    }
}
