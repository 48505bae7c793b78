// Stand-in for Unity.AI.Navigation.NavMeshSurface (AI Navigation package): keeps its bake settings
// and navmesh data; building and updating are accepted and bake nothing, as the navigation
// stand-in (UnityEngine.AI.NavMesh) is one flat floor everywhere.
using UnityEngine;
using UnityEngine.AI;

namespace Unity.AI.Navigation
{
    /// <summary>
    /// This stub has no Volume value, which is 1 in the package; only All and Children exist here.
    /// </summary>
    public enum CollectObjects
    {
        All,
        Children = 2
    }

    public class NavMeshSurface : MonoBehaviour
    {
        [SerializeField] private int agentTypeIDValue;

        public int agentTypeID
        {
            get => agentTypeIDValue;
            set => agentTypeIDValue = value;
        }

        [SerializeField] private CollectObjects collectObjectsValue;

        public CollectObjects collectObjects
        {
            get => collectObjectsValue;
            set => collectObjectsValue = value;
        }

        [SerializeField] private LayerMask layerMaskValue = ~0;

        public LayerMask layerMask
        {
            get => layerMaskValue;
            set => layerMaskValue = value;
        }

        [SerializeField] private NavMeshCollectGeometry useGeometryValue;

        public NavMeshCollectGeometry useGeometry
        {
            get => useGeometryValue;
            set => useGeometryValue = value;
        }

        [SerializeField] private bool overrideVoxelSizeValue;

        public bool overrideVoxelSize
        {
            get => overrideVoxelSizeValue;
            set => overrideVoxelSizeValue = value;
        }

        [SerializeField] private float voxelSizeValue;

        public float voxelSize
        {
            get => voxelSizeValue;
            set => voxelSizeValue = value;
        }

        [SerializeField] private NavMeshData navMeshDataValue;

        public NavMeshData navMeshData
        {
            get => navMeshDataValue;
            set => navMeshDataValue = value;
        }

        public void BuildNavMesh()
        {
            if (navMeshData == null)
            {
                navMeshData = new NavMeshData(agentTypeID);
            }
            navMeshData.position = transform.position;
        }

        public AsyncOperation UpdateNavMesh(NavMeshData data)
        {
            // The data argument is ignored and the operation is returned already complete, unlike
            // the package, which rebuilds that data asynchronously.
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }
}
