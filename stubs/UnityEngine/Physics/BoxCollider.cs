// Stand-in for UnityEngine.BoxCollider (Unity engine): a box given by centre and size in the
// transform's space.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 centerValue;

        public Vector3 center
        {
            get => centerValue;
            set => centerValue = value;
        }

        [SerializeField] private Vector3 sizeValue = Vector3.one;

        public Vector3 size
        {
            get => sizeValue;
            set => sizeValue = value;
        }

        internal override Bounds LocalBounds => new Bounds(center, size);

        public override Vector3 ClosestPoint(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position);
            var half = size * 0.5f;
            var clamped = new Vector3(
                Mathf.Clamp(local.x, center.x - half.x, center.x + half.x),
                Mathf.Clamp(local.y, center.y - half.y, center.y + half.y),
                Mathf.Clamp(local.z, center.z - half.z, center.z + half.z));
            return transform.TransformPoint(clamped);
        }
    }
}
