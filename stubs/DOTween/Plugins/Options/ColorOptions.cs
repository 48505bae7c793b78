// Stand-in for DG.Tweening.Plugins.Options.ColorOptions (DOTween): settings of a colour tween.
namespace DG.Tweening.Plugins.Options
{
    public struct ColorOptions
    {
        // Animate the alpha only, keeping the target's own red, green and blue.
        internal bool alphaOnly;
    }
}
