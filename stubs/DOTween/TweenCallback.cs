// Stand-in for DG.Tweening.TweenCallback (DOTween): the callbacks tweens and sequences call.
namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);
}
