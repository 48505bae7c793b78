// Stand-in for UnityEngine.AI.NavMeshObstacle (Unity engine): holds its shape and carving
// settings; the flat floor of the navigation stand-in (see NavMesh) is not carved.
namespace UnityEngine.AI
{
    public sealed class NavMeshObstacle : Behaviour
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

        [SerializeField] private bool carvingValue;

        public bool carving
        {
            get => carvingValue;
            set => carvingValue = value;
        }

        [SerializeField] private float carvingMoveThresholdValue = 0.1f;

        public float carvingMoveThreshold
        {
            get => carvingMoveThresholdValue;
            set => carvingMoveThresholdValue = value;
        }

        [SerializeField] private bool carveOnlyStationaryValue = true;

        public bool carveOnlyStationary
        {
            get => carveOnlyStationaryValue;
            set => carveOnlyStationaryValue = value;
        }
    }
}
