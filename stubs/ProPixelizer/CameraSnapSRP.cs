// Stand-in for CameraSnapSRP (ProPixelizer): the camera component that snaps the camera to the pixel
// grid while it renders. Nothing is rendered here, so the camera is never snapped and OnCameraSnap is
// not raised.
using System;
using UnityEngine;

public class CameraSnapSRP : MonoBehaviour
{
    public static event Action<CameraSnapSRP> OnCameraSnap
    {
        add
        {
        }
        remove
        {
        }
    }
}
