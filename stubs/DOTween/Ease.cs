// Stand-in for DG.Tweening.Ease (DOTween): the ease curves the game names. Unset (the value of an
// unassigned field) means the default ease, OutQuad. The numbers are DOTween's, so a serialized
// value keeps its meaning.
namespace DG.Tweening
{
    public enum Ease
    {
        Unset = 0,
        Linear = 1,
        InSine = 2,
        OutSine = 3,
        InOutSine = 4,
        InQuad = 5,
        OutQuad = 6,
        InCubic = 8,
        OutCubic = 9,
        InOutCubic = 10,
        OutQuart = 12,
        OutExpo = 18,
        OutCirc = 21,
    }
}
