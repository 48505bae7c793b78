// Stand-in for DG.Tweening.UpdateType (DOTween): in which part of the frame a tween advances.
namespace DG.Tweening
{
    public enum UpdateType
    {
        // In Update.
        Normal,
        // In LateUpdate.
        Late,
    }
}
