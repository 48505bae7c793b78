/*
 * Keychain modifier that sets how much flow the player gains on taking damage, shows that amount
 * in its description, and sets it back to 0 on unapply.
 */
using UnityEngine;
using UnityEngine.Localization;

public class FlowOnDamageKeychain : Keychain {
    [SerializeField] private int flowGainOnDamage = 50;

    public override LocalizedString LocalizedDescription => descriptionLString
        .CreateLocalizedString()
        .AddArguments(("Value", KeychainsDescriptionsUI.AsValue(flowGainOnDamage.ToString())));

    public override void Apply(GameplayManager gameplayManager) {
        gameplayManager.Player.Flow.SetFlowGainOnDamage(flowGainOnDamage);
    }

    public override void Unapply(GameplayManager gameplayManager) {
        // This writes 0 rather than restoring whatever value was set before Apply.
        gameplayManager.Player.Flow.SetFlowGainOnDamage(0);
    }
}
