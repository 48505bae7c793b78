// Stand-in for UnityEngine.AI.NavMesh (Unity engine): no navmesh is baked, so sampling, path
// finding and navmesh ray casts find nothing.
namespace UnityEngine.AI
{
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            return false;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.ClearCorners();
            path.status = NavMeshPathStatus.PathInvalid;
            return false;
        }

        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = default;
            return false;
        }

        // Every area keeps the engine's default cost, as nothing here changes it.
        public static float GetAreaCost(int areaIndex) => 1f;
    }
}
