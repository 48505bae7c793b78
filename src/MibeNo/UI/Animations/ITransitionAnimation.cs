/*
 * Declares a reversible transition animation with animated and instant variants, plus a stop call.
 */
namespace MibeNo.UI.Animations
{
    public interface ITransitionAnimation
    {
        void Show();
        void ShowInstant();
        void Revert();
        void RevertInstant();
        void Stop();
    }
}
