// Stand-in for UnityEngine.MeshCollider (Unity engine): holds its mesh; its box is the mesh's
// bounds.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh sharedMeshValue;

        public Mesh sharedMesh
        {
            get => sharedMeshValue;
            set => sharedMeshValue = value;
        }

        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }
}
