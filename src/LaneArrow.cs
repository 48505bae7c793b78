/*
 * Lets a lane arrow take a material handed to it by assigning it to its serialized decal
 * projector.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class LaneArrow : MonoBehaviour
{
    [SerializeField] private DecalProjector decalProjector;

    public void SetSharedMaterial(Material material)
    {
        decalProjector.material = material;
    }
}
