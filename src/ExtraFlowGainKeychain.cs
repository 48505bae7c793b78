/*
 * Keychain modifier that turns a percentage into the player's extra flow multiplier and resets it
 * to 0 on unapply. The float division makes 50 become 0.5 instead of truncating to 0.
 */
using UnityEngine;

public class ExtraFlowGainKeychain : Keychain {
    [SerializeField] private int extraFlowPercentage = 50;

    public override void Apply(GameplayManager gameplayManager) {
        gameplayManager.Player.Flow.SetExtraFlowMultiplier(extraFlowPercentage / 100f);
    }

    public override void Unapply(GameplayManager gameplayManager) {
        gameplayManager.Player.Flow.SetExtraFlowMultiplier(0);
    }
}
