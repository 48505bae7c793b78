// Stand-in for UnityEngine.Collider (Unity engine): a component holding its shape and flags. Its
// world shape (its own box, sphere or capsule at the transform's position, rotation and scale; any
// other collider, as a mesh, the box of its bounds) is what the physics queries and contacts test;
// its world bounds and closest point come from it. Every collider made is known to the physics
// stand-in. Nothing is simulated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        private static readonly List<Collider> Made = new List<Collider>();

        [SerializeField] private bool enabledValue = true;

        protected Collider()
        {
            Made.Add(this);
        }

        public bool enabled
        {
            get => enabledValue;
            set => enabledValue = value;
        }

        [SerializeField] private bool isTriggerValue;

        public bool isTrigger
        {
            get => isTriggerValue;
            set => isTriggerValue = value;
        }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // The shape's box in the collider's own space.
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);

        public Bounds bounds => transform.TransformBounds(LocalBounds);

        public Vector3 ClosestPoint(Vector3 position) => WorldShape.ClosestPoint(position);

        internal PhysicsShape WorldShape => ShapeAt(transform.position, transform.rotation);

        // The shape with the transform moved to the given position and rotation; by default the
        // world box around the local bounds.
        internal virtual PhysicsShape ShapeAt(Vector3 position, Quaternion rotation)
        {
            return PhysicsShape.Box(PointAt(LocalBounds.center, position, rotation), Vector3.Scale(LocalBounds.extents, Scale), rotation).AxisAligned();
        }

        internal Vector3 PointAt(Vector3 local, Vector3 position, Quaternion rotation) => position + rotation * Vector3.Scale(local, transform.lossyScale);

        internal Vector3 Scale
        {
            get
            {
                var scale = transform.lossyScale;
                return new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
            }
        }

        // The enabled colliders of active objects, in the order they were made.
        internal static List<Collider> Live()
        {
            Made.RemoveAll(x => x.isDestroyed);
            return Made.Where(x => x.enabled && x.gameObject.activeInHierarchy).ToList();
        }
    }
}
