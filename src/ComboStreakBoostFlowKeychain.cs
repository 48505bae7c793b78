/*
 * Keychain modifier that gives the player's flow component a combo bonus on apply and clears it on
 * unapply. The bonus pairs a required streak with a flat flow amount.
 */
using UnityEngine;
using UnityEngine.Localization;

public class ComboStreakBoostFlowKeychain : Keychain {
    [SerializeField] private int requiredStreak = 4;
    [SerializeField] private int flatBonus = 5;

    /// <summary>
    /// With the default fields, ComboValue shows as (&gt;=4) and FlowValue as (+5).
    /// </summary>
    public override LocalizedString LocalizedDescription => descriptionLString
        .CreateLocalizedString()
        .AddArguments(
            ("FlowValue", KeychainsDescriptionsUI.AsValue("+" + flatBonus)),
            ("ComboValue", KeychainsDescriptionsUI.AsValue($">={requiredStreak}")));

    public override void Apply(GameplayManager gameplayManager) {
        gameplayManager.Player.Flow.SetComboBonus(
            requiredStreak,
            flatBonus);
    }

    public override void Unapply(GameplayManager gameplayManager) {
        gameplayManager.Player.Flow.ClearComboBonus();
    }
}
