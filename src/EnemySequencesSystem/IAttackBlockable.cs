/*
 * Declares a check that reports whether a given attack response is correct.
 */
namespace EnemySequencesSystem
{
    public interface IAttackBlockable
    {
        bool IsResponseCorrect(AttackResponse attackResponse);
    }
}
