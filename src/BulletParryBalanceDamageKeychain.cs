/*
 * Keychain modifier that makes the player's parry use its deflect override for shoot-type attacks
 * while applied, and clears that override on unapply.
 */
using UnityEngine.Localization;

public class BulletParryBalanceDamageKeychain : Keychain {
    /// <summary>
    /// The description's Value argument is always 1, not read from a field.
    /// </summary>
    public override LocalizedString LocalizedDescription => descriptionLString
        .CreateLocalizedString()
        .AddArguments(
            ("Value", KeychainsDescriptionsUI.AsValue((1).ToString())));

    public override void Apply(GameplayManager gameplayManager) {
        gameplayManager.Player.Parry.SetDeflectInteractionOverride(AttackType.Shoot, true);
    }

    public override void Unapply(GameplayManager gameplayManager) {
        gameplayManager.Player.Parry.ClearDeflectInteractionOverride(AttackType.Shoot);
    }
}
