// Stand-in for DG.Tweening.Plugins.Options.NoOptions (DOTween): for tweens that have no settings
// (shakes and punches).
namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions
    {
    }
}
