// Stand-in for UnityEngine.SphereCollider (Unity engine): a sphere given by centre and radius in
// the transform's space (scaled by the largest axis of the scale, as the engine does).
namespace UnityEngine
{
    public class SphereCollider : Collider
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

        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * (radius * 2f));

        internal override PhysicsShape ShapeAt(Vector3 position, Quaternion rotation)
        {
            var scale = Scale;
            return PhysicsShape.Point(PointAt(center, position, rotation), radius * Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z)));
        }
    }
}
