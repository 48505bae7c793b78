/*
 * Declares a playable animation with a single Play call.
 */
namespace MibeNo.Animations
{
    public interface IAnimation
    {
        void Play();
    }
}
