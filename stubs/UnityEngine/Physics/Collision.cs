// Stand-in for UnityEngine.Collision (Unity engine): what OnCollisionEnter/Stay hand over. With no
// physics simulated the engine never raises these, so it only carries plain values.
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
