/*
 * Declares a read-only AttackType property for types that carry an attack type.
 */
namespace EnemySequencesSystem
{
    public interface IHasAttackType
    {
        AttackType AttackType{ get; }
    }
}
