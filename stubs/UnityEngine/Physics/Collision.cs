// Stand-in for UnityEngine.Collision (Unity engine): what OnCollisionEnter/Stay hand over: the other
// collider and the bodies' relative velocity. With no solver, the impulse stays zero.
namespace UnityEngine
{
    public class Collision
    {
        public Collider collider { get; internal set; }

        public GameObject gameObject => collider != null ? collider.gameObject : null;

        public Vector3 relativeVelocity { get; internal set; }

        public Vector3 impulse { get; internal set; }
    }
}
