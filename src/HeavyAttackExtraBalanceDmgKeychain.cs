/*
 * Keychain modifier that overrides the heavy attack's balance damage with its initial value plus a
 * bonus, for example 3 + 2 = 5. It clears the override on unapply.
 */
using UnityEngine;
using UnityEngine.Localization;

public class HeavyAttackExtraBalanceDmgKeychain : Keychain {
    [SerializeField] private int extraBalanceDamage = 2;

    public override void Apply(GameplayManager gameplayManager) {
        var heavyAttack = gameplayManager.Player.HeavyAttack;
        heavyAttack.OverrideBalanceDamage(heavyAttack.InitialBalanceDamage + extraBalanceDamage);
    }

    public override void Unapply(GameplayManager gameplayManager) {
        gameplayManager.Player.HeavyAttack.ClearBalanceDamageOverride();
    }
}
