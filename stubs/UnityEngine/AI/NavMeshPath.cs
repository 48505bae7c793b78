// Stand-in for UnityEngine.AI.NavMeshPath and NavMeshPathStatus (Unity engine): a path's corners
// and status, as NavMesh.CalculatePath sets them; a new path is empty and invalid.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete,
        PathPartial,
        PathInvalid
    }

    public sealed class NavMeshPath
    {
        private Vector3[] cornersValue = new Vector3[0];

        public Vector3[] corners => (Vector3[])cornersValue.Clone();

        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

        public void ClearCorners()
        {
            cornersValue = new Vector3[0];
        }

        internal void SetCorners(Vector3[] corners)
        {
            cornersValue = corners;
        }
    }
}
