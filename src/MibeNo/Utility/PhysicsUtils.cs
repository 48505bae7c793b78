using System.Linq;
using UnityEngine;

namespace MibeNo.Utility
{
    /// <summary>
    /// Physics queries shaped like a given collider, and the capsule measurements the movement code
    /// sweeps with. The queried collider itself is never part of the results.
    /// </summary>
    public static class PhysicsUtils
    {
        /// <summary>
        /// The capsule's end-sphere centres as offsets from its transform's position, in world
        /// orientation and scale, so adding any position places the capsule there.
        /// </summary>
        public static CapsuleDimensions GetLocalDimensions(CapsuleCollider collider)
        {
            CapsuleDimensions world = GetWorldDimensions(collider);
            Vector3 position = collider.transform.position;
            return new CapsuleDimensions(world.Point1 - position, world.Point2 - position, world.Radius);
        }

        /// <summary>
        /// The collider's capsule as it would be with its transform moved to position.
        /// </summary>
        public static CapsuleDimensions GetDimensionsAt(CapsuleCollider collider, Vector3 position)
        {
            CapsuleDimensions local = GetLocalDimensions(collider);
            return new CapsuleDimensions(position + local.Point1, position + local.Point2, local.Radius);
        }

        public static Collider[] CapsuleDimensionsOverlap(CapsuleDimensions capsule, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Physics.OverlapCapsule(capsule.Point1, capsule.Point2, capsule.Radius, layerMask, queryTriggerInteraction);
        }

        public static bool CapsuleDimensionsCast(CapsuleDimensions capsule, Vector3 direction, out RaycastHit hit,
            float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Physics.CapsuleCast(capsule.Point1, capsule.Point2, capsule.Radius, direction, out hit, maxDistance,
                layerMask, queryTriggerInteraction);
        }

        /// <summary>
        /// Colliders overlapping the collider's shape where it stands now. Boxes, spheres and
        /// capsules are tested with their own shape, any other collider with its bounds.
        /// </summary>
        public static Collider[] Overlap(this Collider collider, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Collider[] found;
            switch (collider)
            {
                case BoxCollider box:
                    found = Physics.OverlapBox(box.transform.TransformPoint(box.center), GetHalfExtents(box),
                        box.transform.rotation, layerMask, queryTriggerInteraction);
                    break;
                case SphereCollider sphere:
                    found = Physics.OverlapSphere(sphere.transform.TransformPoint(sphere.center), GetRadius(sphere),
                        layerMask, queryTriggerInteraction);
                    break;
                case CapsuleCollider capsule:
                    found = CapsuleDimensionsOverlap(GetWorldDimensions(capsule), layerMask, queryTriggerInteraction);
                    break;
                default:
                    Bounds bounds = collider.bounds;
                    found = Physics.OverlapBox(bounds.center, bounds.extents, Quaternion.identity, layerMask,
                        queryTriggerInteraction);
                    break;
            }

            return found.Where(x => x != collider).ToArray();
        }

        /// <summary>
        /// Sweeps the collider's shape along direction up to maxDistance and returns every hit, in
        /// the order the physics query gives them.
        /// </summary>
        public static RaycastHit[] CastAll(this Collider collider, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits;
            switch (collider)
            {
                case BoxCollider box:
                    hits = Physics.BoxCastAll(box.transform.TransformPoint(box.center), GetHalfExtents(box), direction,
                        box.transform.rotation, maxDistance, layerMask, queryTriggerInteraction);
                    break;
                case SphereCollider sphere:
                    hits = Physics.SphereCastAll(sphere.transform.TransformPoint(sphere.center), GetRadius(sphere),
                        direction, maxDistance, layerMask, queryTriggerInteraction);
                    break;
                case CapsuleCollider capsule:
                    CapsuleDimensions dimensions = GetWorldDimensions(capsule);
                    hits = Physics.CapsuleCastAll(dimensions.Point1, dimensions.Point2, dimensions.Radius, direction,
                        maxDistance, layerMask, queryTriggerInteraction);
                    break;
                default:
                    Bounds bounds = collider.bounds;
                    hits = Physics.BoxCastAll(bounds.center, bounds.extents, direction, Quaternion.identity, maxDistance,
                        layerMask, queryTriggerInteraction);
                    break;
            }

            return hits.Where(x => x.collider != collider).ToArray();
        }

        private static CapsuleDimensions GetWorldDimensions(CapsuleCollider collider)
        {
            Transform transform = collider.transform;
            Vector3 scale = Abs(transform.lossyScale);
            int direction = collider.direction;

            // The radius scales with the larger of the two axes across the capsule, the height
            // with the axis along it, as the engine scales capsule colliders.
            float radiusScale = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (i != direction)
                {
                    radiusScale = Mathf.Max(radiusScale, scale[i]);
                }
            }

            float radius = collider.radius * radiusScale;
            float halfSegment = Mathf.Max(collider.height * scale[direction] * 0.5f - radius, 0f);

            Vector3 axis = Vector3.zero;
            axis[direction] = 1f;
            Vector3 worldAxis = transform.rotation * axis;
            Vector3 worldCenter = transform.TransformPoint(collider.center);

            return new CapsuleDimensions(worldCenter - worldAxis * halfSegment, worldCenter + worldAxis * halfSegment, radius);
        }

        private static Vector3 GetHalfExtents(BoxCollider box)
        {
            return Vector3.Scale(box.size * 0.5f, Abs(box.transform.lossyScale));
        }

        private static float GetRadius(SphereCollider sphere)
        {
            Vector3 scale = Abs(sphere.transform.lossyScale);
            return sphere.radius * Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z));
        }

        private static Vector3 Abs(Vector3 vector)
        {
            return new Vector3(Mathf.Abs(vector.x), Mathf.Abs(vector.y), Mathf.Abs(vector.z));
        }
    }
}
