/*
 * Keychain modifier that raises the player's maximum dash charges by a serialized amount above the
 * initial value, and clears the override on unapply.
 */
using UnityEngine;
using UnityEngine.Localization;

public class ExtraDashKeychain : Keychain {
    [SerializeField] private int extraDashes = 1;

    /// <summary>
    /// The description reads the player template, not the live player. With 2 initial charges and 1
    /// extra, it shows (2 -&gt; 3).
    /// </summary>
    public override LocalizedString LocalizedDescription => descriptionLString
        .CreateLocalizedString()
        .AddArguments(
            ("Value", KeychainsDescriptionsUI.AsChange(
                GameManager.Instance.PlayerTemplate.Dash.InitialMaxCharges,
                GameManager.Instance.PlayerTemplate.Dash.InitialMaxCharges + extraDashes)));

    public override void Apply(GameplayManager gameplayManager) {
        var dash = gameplayManager.Player.Dash;
        dash.OverrideMaxCharges(dash.InitialMaxCharges + extraDashes);
    }

    public override void Unapply(GameplayManager gameplayManager) {
        gameplayManager.Player.Dash.ClearMaxChargesOverride();
    }
}
