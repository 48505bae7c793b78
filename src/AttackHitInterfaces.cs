/*
 * Attack-hit contracts: take over damage dealing for accepted targets, supply an attack response,
 * or receive the list of hit targets.
 */
using MibeNo.CharacterActionsSystem;

public interface IAttackHitOverride
{
    bool CanApply(Entity target);

    void DealDamage(Entity target, int damage);
}

public interface IAttackResponder
{
    AttackResponse GetAttackResponse();
}

public interface IAttackHitResult
{
    void OnHitResult(System.Collections.Generic.IReadOnlyList<TargetHit> hitTargets, bool useHitFX);
}
