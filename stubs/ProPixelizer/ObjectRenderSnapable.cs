// Stand-in for ObjectRenderSnapable (ProPixelizer): snaps an object to the pixel grid of a reference
// transform while it renders. It holds the reference; nothing is rendered here.
using UnityEngine;

public class ObjectRenderSnapable : MonoBehaviour
{
    public Transform PixelGridReference;
}
