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

        internal override PhysicsShape ShapeAt(Vector3 position, Quaternion rotation)
        {
            return PhysicsShape.Box(PointAt(center, position, rotation), Vector3.Scale(size * 0.5f, Scale), rotation);
        }
    }
}
