/*
 * Keychain that raises the player's pistol damage by a flat amount while applied. Its description
 * shows the change based on the player template's shoot damage.
 */
using UnityEngine;
using UnityEngine.Localization;

public class PistolExtraDamageKeychain : Keychain
{
    [SerializeField] private int extraDamage = 1;
    
    public override LocalizedString LocalizedDescription => LocalizedStringUtils.AddArguments(
        descriptionLString.CreateLocalizedString(), (
            
            "Value", KeychainsDescriptionsUI.AsChange(
                from: GameManager.Instance.PlayerTemplate.Shoot.InitialDamage,
                to: GameManager.Instance.PlayerTemplate.Shoot.InitialDamage + extraDamage
            ) 
        )
    );
    
    public override void Apply(GameplayManager gameplayManager)
    {
        var shoot = gameplayManager.Player.Shoot;
        // The override is computed from InitialDamage rather than current damage, so applying
        // again still gives 2 + 1 = 3, not 4.
        shoot.OverrideDamage(shoot.InitialDamage + extraDamage);
    }

    public override void Unapply(GameplayManager gameplayManager)
    {
        // Clearing the override leaves the shot's damage no longer overridden.
        gameplayManager.Player.Shoot.ClearDamageOverride();
    }
}
