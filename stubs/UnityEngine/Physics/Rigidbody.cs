// Stand-in for UnityEngine.Rigidbody (Unity engine): a component holding its body settings. Its
// position and rotation are the transform's; MovePosition moves the transform and
// AddForce changes the velocity by force over mass; SweepTestAll sweeps its colliders through the
// scene's colliders. Nothing is simulated over time.
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        [SerializeField] private Vector3 velocityValue;

        public Vector3 velocity
        {
            get => velocityValue;
            set => velocityValue = value;
        }

        [SerializeField] private Vector3 angularVelocityValue;

        public Vector3 angularVelocity
        {
            get => angularVelocityValue;
            set => angularVelocityValue = value;
        }

        [SerializeField] private float massValue = 1f;

        public float mass
        {
            get => massValue;
            set => massValue = value;
        }

        [SerializeField] private float dragValue;

        public float drag
        {
            get => dragValue;
            set => dragValue = value;
        }

        [SerializeField] private bool isKinematicValue;

        public bool isKinematic
        {
            get => isKinematicValue;
            set => isKinematicValue = value;
        }

        [SerializeField] private bool useGravityValue = true;

        public bool useGravity
        {
            get => useGravityValue;
            set => useGravityValue = value;
        }

        [SerializeField] private RigidbodyInterpolation interpolationValue;

        public RigidbodyInterpolation interpolation
        {
            get => interpolationValue;
            set => interpolationValue = value;
        }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void MovePosition(Vector3 position) => transform.position = position;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    velocity += force * (Time.fixedDeltaTime / mass);
                    break;
                case ForceMode.Acceleration:
                    velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    velocity += force / mass;
                    break;
                case ForceMode.VelocityChange:
                    velocity += force;
                    break;
            }
        }

        // Each enabled collider of the body swept along the direction, against the other colliders
        // of every layer that it doesn't already overlap and isn't ignored with, nearest first.
        public RaycastHit[] SweepTestAll(Vector3 direction, float maxDistance = Mathf.Infinity, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var own = Collider.Live().Where(x => x.attachedRigidbody == this).ToList();
            var others = Physics.Candidates(Physics.AllLayers, queryTriggerInteraction).Where(x => x.attachedRigidbody != this).ToList();
            return own.SelectMany(collider => Physics.Cast(collider.WorldShape, direction, maxDistance, others.Where(x => !Physics.Ignored(collider, x)), false))
                .OrderBy(x => x.distance)
                .ToArray();
        }
    }
}
