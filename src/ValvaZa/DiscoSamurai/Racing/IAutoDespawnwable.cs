/*
 * Declares an object that can report being out of view and can despawn.
 */
namespace ValvaZa.DiscoSamurai.Racing
{
    public interface IAutoDespawnwable
    {
        bool IsOutOfView();
        void Despawn();
    }
}
