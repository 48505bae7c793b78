// Stand-in for DG.Tweening.Plugins.Core.ABSTweenPlugin (DOTween): what turns a tween's start and
// end values and its eased progress into the value it writes. T1 is the animated value's type, T2
// the type of the start and end values, TPlugOptions the tween's settings.
namespace DG.Tweening.Plugins
{
    public abstract class ABSTweenPlugin<T1, T2, TPlugOptions> where TPlugOptions : struct
    {
        // The start (or end) value that the target's current value stands for.
        internal abstract T2 ConvertToStartValue(T1 current);

        // The value at the eased progress t (0 at the start, 1 at the end). current is the value
        // the target has now, for plugins that keep part of it.
        internal abstract T1 Evaluate(ref TPlugOptions options, T2 startValue, T2 endValue, float t, T1 current);
    }
}
