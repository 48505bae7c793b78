// Stand-in for DG.Tweening.Tweener (DOTween): a tween that animates one value; see TweenerCore.
namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
        }
    }
}
