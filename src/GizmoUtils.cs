using UnityEngine;

public static class GizmoUtils
{
    /// <summary>
    /// Draws the collider's outline in the current gizmo colour: boxes, spheres and capsules with
    /// their own shape, in the collider's transform, and any other collider as its bounds.
    /// </summary>
    public static void DrawCollider(Collider collider)
    {
        Matrix4x4 previousMatrix = Gizmos.matrix;
        Gizmos.matrix = collider.transform.localToWorldMatrix;

        switch (collider)
        {
            case BoxCollider box:
                Gizmos.DrawWireCube(box.center, box.size);
                break;
            case SphereCollider sphere:
                Gizmos.DrawWireSphere(sphere.center, sphere.radius);
                break;
            case CapsuleCollider capsule:
                DrawCapsule(capsule);
                break;
            default:
                Gizmos.matrix = Matrix4x4.identity;
                Bounds bounds = collider.bounds;
                Gizmos.DrawWireCube(bounds.center, bounds.size);
                break;
        }

        Gizmos.matrix = previousMatrix;
    }

    /// <summary>
    /// The two end spheres and the four lines joining their sides.
    /// </summary>
    private static void DrawCapsule(CapsuleCollider capsule)
    {
        Vector3 axis = Vector3.zero;
        axis[capsule.direction] = 1f;
        Vector3 side = Vector3.zero;
        side[(capsule.direction + 1) % 3] = 1f;
        Vector3 otherSide = Vector3.Cross(axis, side);

        float halfSegment = Mathf.Max(capsule.height * 0.5f - capsule.radius, 0f);
        Vector3 top = capsule.center + axis * halfSegment;
        Vector3 bottom = capsule.center - axis * halfSegment;

        Gizmos.DrawWireSphere(top, capsule.radius);
        Gizmos.DrawWireSphere(bottom, capsule.radius);
        foreach (Vector3 direction in new[] { side, -side, otherSide, -otherSide })
        {
            Gizmos.DrawLine(top + direction * capsule.radius, bottom + direction * capsule.radius);
        }
    }
}
