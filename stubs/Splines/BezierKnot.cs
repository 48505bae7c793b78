// Stand-in for UnityEngine.Splines.BezierKnot (Splines package): a knot's position with its
// incoming and outgoing tangents (in the knot's rotated frame) and its rotation.
namespace UnityEngine.Splines
{
    public struct BezierKnot
    {
        public Vector3 Position;
        public Vector3 TangentIn;
        public Vector3 TangentOut;
        public Quaternion Rotation;

        public BezierKnot(Vector3 position)
        {
            Position = position;
            TangentIn = Vector3.zero;
            TangentOut = Vector3.zero;
            Rotation = Quaternion.identity;
        }
    }
}
