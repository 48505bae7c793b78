/*
 * Keychain modifier that lengthens the heavy attack's range by a percentage and adds balance
 * damage. Both values are computed from the attack's initial values, and unapply restores both.
 */
using UnityEngine;
using UnityEngine.Localization;

public class HeavyAttackExtraRangeKeychain : Keychain {
    [SerializeField] private int extraRangePercentage = 50;
    [SerializeField] private int extraBalanceDamage = 1;

    /// <summary>
    /// Range shows as a percentage, for example (+50%). Damage shows as a change from the player
    /// template's initial balance damage, for example (1 -&gt; 2) for an initial value of 1.
    /// </summary>
    public override LocalizedString LocalizedDescription => descriptionLString
        .CreateLocalizedString()
        .AddArguments(
            ("RangeValue", KeychainsDescriptionsUI.AsValue("+" + Mathf.RoundToInt(extraRangePercentage) + "%")),
            ("DamageValue", KeychainsDescriptionsUI.AsChange(
                GameManager.Instance.PlayerTemplate.HeavyAttack.InitialBalanceDamage,
                GameManager.Instance.PlayerTemplate.HeavyAttack.InitialBalanceDamage + extraBalanceDamage)));

    public override void Apply(GameplayManager gameplayManager) {
        var heavyAttack = gameplayManager.Player.HeavyAttack;
        // Scales from the initial range rather than the current one. At 50 percent, a range of 2
        // becomes 2 * 1.5 = 3.
        heavyAttack.SetAttackRange(heavyAttack.InitialAttackRange * (1 + extraRangePercentage / 100f));
        heavyAttack.OverrideBalanceDamage(heavyAttack.InitialBalanceDamage + extraBalanceDamage);
    }

    public override void Unapply(GameplayManager gameplayManager) {
        var heavyAttack = gameplayManager.Player.HeavyAttack;

        // Range is reset by writing the initial value directly, while damage goes through the
        // override-clearing call.
        heavyAttack.SetAttackRange(heavyAttack.InitialAttackRange);
        heavyAttack.ClearBalanceDamageOverride();
    }
}
