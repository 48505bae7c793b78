using UnityEngine;

namespace MibeNo.Utility
{
    /// <summary>
    /// Conversions between the top-down 2D plane the gameplay reasons in and the 3D world, where
    /// 2D x is world x, 2D y is world z and world y is height. VectorExtensions offers the same as
    /// extension methods.
    /// </summary>
    public static class SpaceUtils
    {
        /// <summary>
        /// Drops the height: (1, 5, 2) gives (1, 2).
        /// </summary>
        public static Vector2 TopDown3DTo2D(Vector3 vector)
        {
            return new Vector2(vector.x, vector.z);
        }

        /// <summary>
        /// Places the 2D vector on the ground plane: (1, 2) gives (1, 0, 2).
        /// </summary>
        public static Vector3 TopDown2DTo3D(Vector2 vector)
        {
            return new Vector3(vector.x, 0f, vector.y);
        }

        /// <summary>
        /// Keeps x and z and replaces the height with y, zero by default.
        /// </summary>
        public static Vector3 OnlyXZ(Vector3 vector, float y = 0f)
        {
            return new Vector3(vector.x, y, vector.z);
        }
    }
}
