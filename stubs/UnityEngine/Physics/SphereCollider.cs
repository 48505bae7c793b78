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

        public override Vector3 ClosestPoint(Vector3 position)
        {
            var scale = transform.lossyScale;
            var worldRadius = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            var worldCenter = transform.TransformPoint(center);
            var offset = position - worldCenter;
            return offset.magnitude <= worldRadius ? position : worldCenter + offset.normalized * worldRadius;
        }
    }
}
