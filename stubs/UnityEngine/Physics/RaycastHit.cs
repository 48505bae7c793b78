// Stand-in for UnityEngine.RaycastHit (Unity engine): what a physics query reports about a hit.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Collider collider { get; set; }

        public Transform transform => collider != null ? collider.transform : null;

        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }
}
