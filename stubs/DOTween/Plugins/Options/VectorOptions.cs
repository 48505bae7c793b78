// Stand-in for DG.Tweening.Plugins.Options.VectorOptions (DOTween): settings of a Vector2 or
// Vector3 tween.
namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions
    {
        // Round each component of the animated value to whole numbers.
        internal bool snapping;
    }
}
