/// <summary>
/// Performs an attack, reporting completion through a callback and returning an AttackResult.
/// </summary>
public interface IAttack : IAttackBase
{
    AttackResult Perform(System.Action onFinished);
}
