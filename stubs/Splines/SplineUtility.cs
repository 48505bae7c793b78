// Stand-in for UnityEngine.Splines.SplineUtility (Splines package): walking a given distance along
// a spline from a normalized position.
namespace UnityEngine.Splines
{
    public static class SplineUtility
    {
        // The point relativeDistance further along than fromT (normalized), with its normalized
        // position in resultPointT; the walk stops at either end.
        public static Vector3 GetPointAtLinearDistance(this Spline spline, float fromT, float relativeDistance, out float resultPointT)
        {
            var length = spline.GetLength();
            var distance = Mathf.Clamp(Mathf.Clamp01(fromT) * length + relativeDistance, 0f, length);
            resultPointT = length > 0f ? distance / length : 0f;
            return spline.EvaluatePosition(resultPointT);
        }
    }
}
