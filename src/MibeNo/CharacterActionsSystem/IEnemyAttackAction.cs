namespace MibeNo.CharacterActionsSystem
{
    /// <summary>
    /// Marks an attack action performed by an enemy.
    /// </summary>
    public interface IEnemyAttackAction : IAttackAction
    {
    }
}
