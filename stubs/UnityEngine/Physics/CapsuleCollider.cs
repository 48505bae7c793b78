// Stand-in for UnityEngine.CapsuleCollider (Unity engine): a capsule given by centre, radius,
// height and axis (direction 0 = X, 1 = Y, 2 = Z) in the transform's space.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 centerValue;

        public Vector3 center
        {
            get => centerValue;
            set => centerValue = value;
        }

        [SerializeField] private float radiusValue = 0.5f;

        public float radius
        {
            get => radiusValue;
            set => radiusValue = value;
        }

        [SerializeField] private float heightValue = 2f;

        public float height
        {
            get => heightValue;
            set => heightValue = value;
        }

        [SerializeField] private int directionValue = 1;

        public int direction
        {
            get => directionValue;
            set => directionValue = value;
        }

        internal override Bounds LocalBounds
        {
            get
            {
                var size = Vector3.one * (radius * 2f);
                size[direction] = Mathf.Max(height, radius * 2f);
                return new Bounds(center, size);
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            var axis = Vector3.zero;
            axis[direction] = 1f;
            var halfSegment = Mathf.Max(0f, height * 0.5f - radius);
            var a = transform.TransformPoint(center - axis * halfSegment);
            var b = transform.TransformPoint(center + axis * halfSegment);
            var scale = transform.lossyScale;
            var worldRadius = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            var ab = b - a;
            var t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(position - a, ab) / ab.sqrMagnitude) : 0f;
            var onSegment = a + ab * t;
            var offset = position - onSegment;
            return offset.magnitude <= worldRadius ? position : onSegment + offset.normalized * worldRadius;
        }
    }
}
