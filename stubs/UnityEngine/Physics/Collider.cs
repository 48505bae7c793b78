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

        public Bounds bounds => transform.TransformBounds(LocalBounds);

        public virtual Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
    }
}
