// Stand-in for UnityEngine.AI.NavMeshAgent (Unity engine): keeps its settings; as the navigation
// mesh is one floor everywhere (see NavMesh), an enabled agent of an active object is always on it,
// and Warp moves the transform there.
namespace UnityEngine.AI
{
    public sealed class NavMeshAgent : Behaviour
    {
        [SerializeField] private bool updatePositionValue = true;

        public bool updatePosition
        {
            get => updatePositionValue;
            set => updatePositionValue = value;
        }

        [SerializeField] private bool updateRotationValue = true;

        public bool updateRotation
        {
            get => updateRotationValue;
            set => updateRotationValue = value;
        }

        [SerializeField] private bool updateUpAxisValue = true;

        public bool updateUpAxis
        {
            get => updateUpAxisValue;
            set => updateUpAxisValue = value;
        }

        public bool isOnNavMesh => isActiveAndEnabled;

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            return true;
        }
    }
}
