/*
 * Declares a state reset for pooled objects.
 */
namespace Utility.Pooling
{
    public interface IResetable
    {
        void ResetState();
    }
}
