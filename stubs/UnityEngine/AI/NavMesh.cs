// Stand-in for UnityEngine.AI.NavMesh (Unity engine): the navigation mesh is one open, flat floor of
// the walkable area (area 0) everywhere: a point samples to itself, a path is the straight line
// between its ends (complete), and a navmesh ray cast is never blocked. A query whose area mask
// leaves the walkable area out finds nothing.
namespace UnityEngine.AI
{
    public static class NavMesh
    {
        public const int AllAreas = -1;

        private const int WalkableMask = 1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            var found = (areaMask & WalkableMask) != 0;
            hit = found ? new NavMeshHit { position = sourcePosition, mask = WalkableMask, hit = true } : default;
            return found;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            var found = (areaMask & WalkableMask) != 0;
            path.SetCorners(found ? new[] { sourcePosition, targetPosition } : new Vector3[0]);
            path.status = found ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
            return found;
        }

        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = targetPosition, mask = WalkableMask };
            return false;
        }

        // Every area keeps the engine's default cost, as nothing here changes it.
        public static float GetAreaCost(int areaIndex) => 1f;
    }
}
