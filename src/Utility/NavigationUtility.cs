using UnityEngine;
using UnityEngine.AI;

namespace Utility
{
    public static class NavigationUtility
    {
        /// <summary>
        /// The length of the path along its corners; zero for a path with fewer than two.
        /// </summary>
        public static float CalculateLength(NavMeshPath path)
        {
            Vector3[] corners = path.corners;
            float length = 0f;
            for (int i = 1; i < corners.Length; i++)
            {
                length += Vector3.Distance(corners[i - 1], corners[i]);
            }

            return length;
        }
    }
}
