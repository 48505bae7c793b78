// Stand-in for UnityEngine.AI.NavMeshAgent (Unity engine): keeps its settings; with no navmesh
// it is never on one and finds no path. Warp moves the transform.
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

        public bool isOnNavMesh => false;

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            return false;
        }
    }
}
