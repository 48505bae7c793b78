/*
 * Keychain modifier that sets how much flow the player has when combat starts, shows that amount
 * in its description, and sets it back to 0 on unapply.
 */
using UnityEngine;
using UnityEngine.Localization;

public class FlowOnStartKeychain : Keychain {
    [SerializeField] private int flowOnStart = 50;

    public override LocalizedString LocalizedDescription => descriptionLString
        .CreateLocalizedString()
        .AddArguments(("Value", KeychainsDescriptionsUI.AsValue(flowOnStart.ToString())));

    public override void Apply(GameplayManager gameplayManager) {
        gameplayManager.Player.Flow.SetFlowOnCombatStart(flowOnStart);
    }

    public override void Unapply(GameplayManager gameplayManager) {
        // This writes 0 rather than restoring whatever value was set before Apply.
        gameplayManager.Player.Flow.SetFlowOnCombatStart(0);
    }
}
