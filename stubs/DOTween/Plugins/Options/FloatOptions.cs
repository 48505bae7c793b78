// Stand-in for DG.Tweening.Plugins.Options.FloatOptions (DOTween): settings of a float tween.
namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
        // Round the animated value to whole numbers.
        internal bool snapping;
    }
}
