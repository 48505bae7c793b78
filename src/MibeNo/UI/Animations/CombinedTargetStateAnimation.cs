/*
 * Groups several target-state animations so that one Play, ShowEndState or Stop call reaches each
 * of them in array order. Nothing waits for anything else, so the members run side by side; an
 * empty array makes every call do nothing.
 */
namespace MibeNo.UI.Animations
{
    public class CombinedTargetStateAnimation : ITargetStateAnimation
    {
        private readonly ITargetStateAnimation[] animations;

        public CombinedTargetStateAnimation(params ITargetStateAnimation[] animations)
        {
            this.animations = animations;
        }

        public void Play()
        {
            foreach (ITargetStateAnimation animation in animations)
            {
                animation.Play();
            }
        }

        public void ShowEndState()
        {
            foreach (ITargetStateAnimation animation in animations)
            {
                animation.ShowEndState();
            }
        }

        public void Stop()
        {
            foreach (ITargetStateAnimation animation in animations)
            {
                animation.Stop();
            }
        }
    }
}
