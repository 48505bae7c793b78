using UnityEngine;

namespace MibeNo.Utility
{
    /// <summary>
    /// Vector helpers written as extension methods, e.g. position.TopDown3DTo2D().
    /// </summary>
    public static class VectorExtensions
    {
        public static Vector2 TopDown3DTo2D(this Vector3 vector)
        {
            return SpaceUtils.TopDown3DTo2D(vector);
        }

        public static Vector3 TopDown2DTo3D(this Vector2 vector)
        {
            return SpaceUtils.TopDown2DTo3D(vector);
        }

        public static Vector3 OnlyXZ(this Vector3 vector, float y = 0f)
        {
            return SpaceUtils.OnlyXZ(vector, y);
        }

        /// <summary>
        /// Component-wise reciprocal, e.g. to undo a scale: (2, 4, 0.5) gives (0.5, 0.25, 2).
        /// </summary>
        public static Vector3 Inverse(this Vector3 vector)
        {
            return new Vector3(1f / vector.x, 1f / vector.y, 1f / vector.z);
        }
    }
}
