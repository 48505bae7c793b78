using UnityEngine;

namespace MibeNo.Utility
{
    /// <summary>
    /// A capsule as the physics queries take it: the centres of its two end spheres and their
    /// radius. The points are world positions or offsets from a position, as the caller uses them.
    /// </summary>
    public readonly struct CapsuleDimensions
    {
        public Vector3 Point1 { get; }
        public Vector3 Point2 { get; }
        public float Radius { get; }

        public CapsuleDimensions(Vector3 point1, Vector3 point2, float radius)
        {
            Point1 = point1;
            Point2 = point2;
            Radius = radius;
        }
    }
}
