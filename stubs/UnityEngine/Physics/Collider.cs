// Stand-in for UnityEngine.Collider (Unity engine): a component holding its shape and flags; its
// world bounds and closest point come from the transform and the shape. Nothing is simulated.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool enabledValue = true;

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

        public Bounds bounds
        {
            get
            {
                var local = LocalBounds;
                var world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                foreach (var x in new[] { -1f, 1f })
                foreach (var y in new[] { -1f, 1f })
                foreach (var z in new[] { -1f, 1f })
                {
                    world.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3(x, y, z))));
                }
                return world;
            }
        }

        public virtual Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
    }
}
