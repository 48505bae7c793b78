// Stand-in for UnityEngine.AI.NavMeshData (Unity engine): a baked-navmesh asset holding its agent
// type and placement; it holds no polygons, as nothing is baked.
namespace UnityEngine.AI
{
    public enum NavMeshCollectGeometry
    {
        RenderMeshes,
        PhysicsColliders
    }

    public sealed class NavMeshData : Object
    {
        public NavMeshData()
        {
        }

        public NavMeshData(int agentTypeID)
        {
            this.agentTypeID = agentTypeID;
        }

        internal int agentTypeID { get; }

        public Vector3 position { get; set; }
    }
}
