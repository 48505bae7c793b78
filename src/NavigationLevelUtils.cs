/*
 * Adds a NavMeshModifierVolume to a collider's GameObject, sized to the collider's local bounds
 * plus a margin and tagged with the given area index. Box, mesh, sphere and capsule colliders each
 * set their own center and size. Any other collider gets the component with its default center and
 * size.
 */
using MibeNo.Utility;
using Unity.AI.Navigation;
using UnityEngine;

public static class NavigationLevelUtils
{
    public static void AddProximityArea(Collider collider, int navMeshAreaIndex, Vector3 proximitySize)
    {
        // The margin arrives in world units and the volume is sized in local units, so each axis
        // is divided by the lossy scale. Example: a margin of (2,2,2) on a scale of (2,1,4)
        // becomes (1,2,0.5).
        proximitySize = Vector3.Scale(proximitySize, collider.transform.lossyScale.Inverse());

        var volume = collider.gameObject.AddComponent<NavMeshModifierVolume>();
        volume.area = navMeshAreaIndex;

        if (collider is BoxCollider boxCollider)
        {
            volume.center = boxCollider.center;
            volume.size = boxCollider.size + proximitySize;
        }
        else if (collider is MeshCollider meshCollider)
        {
            // A mesh collider with no mesh gets a zero-size volume at the default center.
            if (meshCollider.sharedMesh == null)
            {
                volume.size = Vector3.zero;
            }
            else
            {
                volume.center = meshCollider.sharedMesh.bounds.center;
                volume.size = meshCollider.sharedMesh.bounds.size + proximitySize;
            }
        }
        else if (collider is SphereCollider sphereCollider)
        {
            volume.center = sphereCollider.center;
            // The diameter is used on every axis.
            volume.size = Vector3.one * (sphereCollider.radius * 2) + proximitySize;
        }
        else if (collider is CapsuleCollider capsuleCollider)
        {
            volume.center = capsuleCollider.center;
            var diameter = capsuleCollider.radius * 2;
            var capsuleSize = Vector3.one * diameter;
            // direction 0, 1 or 2 selects the X, Y or Z axis. Height is kept at least one
            // diameter. Example: radius 0.5, height 3 and direction 1 give a size of (1,3,1).
            capsuleSize[capsuleCollider.direction] = Mathf.Max(capsuleCollider.height, diameter);
            volume.size = capsuleSize + proximitySize;
        }
    }
}
