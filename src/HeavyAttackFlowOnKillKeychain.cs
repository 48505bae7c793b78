/*
 * Keychain modifier that gives the same flow-on-kill amount to the player's heavy attack, shoot,
 * kick and throw abilities, and sets each back to 0 on unapply.
 */
using UnityEngine;
using UnityEngine.Localization;

public class HeavyAttackFlowOnKillKeychain : Keychain {
    [SerializeField] private int flowGainOnKill = 15;

    public override LocalizedString LocalizedDescription => descriptionLString
        .CreateLocalizedString()
        .AddArguments(("Value", KeychainsDescriptionsUI.AsValue("+" + flowGainOnKill)));

    public override void Apply(GameplayManager gameplayManager) {
        // Apply and Unapply touch the same four abilities. Any ability added here needs a matching
        // reset below.
        gameplayManager.Player.HeavyAttack.SetFlowGainOnKill(flowGainOnKill);
        gameplayManager.Player.Shoot.SetFlowGainOnKill(flowGainOnKill);
        gameplayManager.Player.Kick.SetFlowGainOnKill(flowGainOnKill);
        gameplayManager.Player.ThrowPower.SetFlowGainOnKill(flowGainOnKill);
    }

    public override void Unapply(GameplayManager gameplayManager) {
        gameplayManager.Player.HeavyAttack.SetFlowGainOnKill(0);
        gameplayManager.Player.Shoot.SetFlowGainOnKill(0);
        gameplayManager.Player.Kick.SetFlowGainOnKill(0);
        gameplayManager.Player.ThrowPower.SetFlowGainOnKill(0);
    }
}
