/*
 * Runs an action either at once or after a delay on unscaled time, behind the same Play,
 * ShowEndState and Stop calls as the other target-state animations. The pending delayed call is
 * the only state. Each method kills that call before acting, so a restarted Play or a ShowEndState
 * cannot be followed by a stale timer firing the action again.
 */
using DG.Tweening;

namespace MibeNo.UI.Animations
{
    public class CallbackTargetStateAnimation : ITargetStateAnimation
    {
        private readonly System.Action setStateAction;
        private readonly float delay;

        private Tween currentTween;

        public CallbackTargetStateAnimation(System.Action setStateAction, float delay)
        {
            this.setStateAction = setStateAction;
            this.delay = delay;
        }

        public void Play()
        {
            if (currentTween.IsActive())
            {
                currentTween.Kill();
            }

            // A delay of exactly zero invokes the action before Play returns instead of scheduling
            // a delayed call.
            if (delay == 0f)
            {
                setStateAction.Invoke();
            }
            else
            {
                currentTween = DOVirtual.DelayedCall(delay, new TweenCallback(setStateAction.Invoke))
                    .SetUpdate(true);
            }
        }

        public void ShowEndState()
        {
            if (currentTween.IsActive())
            {
                currentTween.Kill();
            }
            
            setStateAction.Invoke();
        }

        public void Stop()
        {
            if (currentTween.IsActive())
            {
                currentTween.Kill();
            }
        }
    }
}
