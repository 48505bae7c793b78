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

        // The radius scales with the larger of the two axes across the capsule, the height with
        // the axis along it, as the engine scales capsule colliders.
        internal override PhysicsShape ShapeAt(Vector3 position, Quaternion rotation)
        {
            var scale = Scale;
            var radiusScale = 0f;
            for (var i = 0; i < 3; i++)
            {
                radiusScale = i != direction ? Mathf.Max(radiusScale, scale[i]) : radiusScale;
            }
            var worldRadius = radius * radiusScale;
            var halfSegment = Mathf.Max(height * scale[direction] * 0.5f - worldRadius, 0f);
            var axis = Vector3.zero;
            axis[direction] = 1f;
            var middle = PointAt(center, position, rotation);
            var along = rotation * axis * halfSegment;
            return PhysicsShape.Segment(middle - along, middle + along, worldRadius);
        }
    }
}
