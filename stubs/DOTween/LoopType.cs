// Stand-in for DG.Tweening.LoopType (DOTween): how a looping tween starts its next cycle.
namespace DG.Tweening
{
    public enum LoopType
    {
        // Each cycle runs again from the start.
        Restart,
        // Every other cycle runs backwards.
        Yoyo,
    }
}
