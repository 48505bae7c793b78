// Stand-in for UnityEngine.Splines.TangentMode and PathIndexUnit (Splines package).
namespace UnityEngine.Splines
{
    public enum TangentMode
    {
        AutoSmooth,
        Linear
    }

    public enum PathIndexUnit
    {
        Distance,
        Normalized,
        Knot
    }
}
