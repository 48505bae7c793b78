// Stand-in for DG.Tweening.TweenExtensions (DOTween): controlling and asking a tween. They take a
// null or killed tween quietly (IsActive answers false), and leave a tween inside a sequence to
// its sequence.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        // Kills the tween, sending it to its end first when complete is true. OnKill is called.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active || t.sequenceParent != null)
            {
                return;
            }
            if (complete)
            {
                t.DoComplete(true);
            }
            t.DoKill();
        }

        // Sends the tween to its end (calling OnComplete); sequence callbacks on the way are skipped.
        public static void Complete(this Tween t) => t?.DoComplete(false);

        // Sends the tween to its end; withCallbacks also calls the sequence callbacks on the way.
        public static void Complete(this Tween t, bool withCallbacks) => t?.DoComplete(withCallbacks);

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.active && t.sequenceParent == null)
            {
                t.isPlaying = false;
            }
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && t.sequenceParent == null && !t.isComplete)
            {
                t.isPlaying = true;
            }
            return t;
        }

        public static bool IsActive(this Tween t) => t != null && t.active;
    }
}
