// Stand-in for UnityEngine.AI.NavMeshHit (Unity engine): the result of a navmesh query.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }

        public int mask { get; set; }

        public bool hit { get; set; }
    }
}
