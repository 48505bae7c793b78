// Stand-in for UnityEngine.Plane (Unity engine): a real plane, normal . p + distance = 0.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Plane, this stub has no normal or distance properties and no GetSide,
    /// ClosestPointOnPlane or three-point constructor.
    /// </summary>
    [Serializable]
    public struct Plane
    {
        private Vector3 m_Normal;
        private float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal.normalized;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public Plane(Vector3 inNormal, float d)
        {
            m_Normal = inNormal.normalized;
            m_Distance = d;
        }

        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(m_Normal, point) + m_Distance;

        public bool Raycast(Ray ray, out float enter)
        {
            var facing = Vector3.Dot(ray.direction, m_Normal);
            var along = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Mathf.Approximately(facing, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = along / facing;
            return enter > 0f;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(normal:{0}, distance:{1:F2})", m_Normal, m_Distance);
        }
    }
}
