// Stand-in for DG.Tweening.Core.DOGetter and DOSetter (DOTween): how a tween reads and writes the
// value it animates.
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}
