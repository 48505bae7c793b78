/*
 * Declares an animation toward a target state that can play, jump to its end state, or stop.
 */
namespace MibeNo.UI.Animations
{
    public interface ITargetStateAnimation
    {
        void Play();
        void ShowEndState();
        void Stop();
    }
}
