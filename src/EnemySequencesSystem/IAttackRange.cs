/*
 * Declares a check of whether an entity lies within an attack's range.
 */
namespace EnemySequencesSystem
{
    public interface IAttackRange
    {
        bool IsTargetInRange(Entity entity);
    }
}
