/*
 * Jumps the base layer straight to a named state at its start, clearing registered triggers,
 * instead of transitioning to it.
 */
namespace MibeNo.Animations
{
    public class StateAnimation : IAnimation
    {
        private readonly AnimatorWrapper animatorWrapper;
        private readonly string state;

        public StateAnimation(AnimatorWrapper animatorWrapper, string state)
        {
            this.animatorWrapper = animatorWrapper;
            this.state = state;
        }

        public void Play()
        {
            animatorWrapper.PlayStateNormalized(state);
        }
    }
}
