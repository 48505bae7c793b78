/*
 * Keychain that lengthens kick range by a percentage and adds flat damage to kick hazards. Its
 * description shows both values.
 */
using UnityEngine;
using UnityEngine.Localization;

public class KickExtraRangeKeychain : Keychain
{
    [SerializeField] private float extraRangePercentage = 50;
    [SerializeField] private int extraHazardFlatDmg = 2;

    /// <summary>
    /// With the defaults the distance reads "+50%", and the damage reads as a change from the
    /// config's default hazard damage to that value plus 2.
    /// </summary>
    public override LocalizedString LocalizedDescription => LocalizedStringUtils.AddArguments(
        descriptionLString.CreateLocalizedString(), (
            
            "DistanceValue", KeychainsDescriptionsUI.AsValue("+" + Mathf.RoundToInt(extraRangePercentage) + "%")
            
        ), (
            
            "DamageValue", KeychainsDescriptionsUI.AsChange(
                from: GameManager.Instance.GameConfig.HazardDefaultHealthDamage,
                to: GameManager.Instance.GameConfig.HazardDefaultHealthDamage + extraHazardFlatDmg
            ) 
        )
    );

    public override void Apply(GameplayManager gameplayManager)
    {
        var kickAttack = gameplayManager.Player.Kick;
        
        // The percentage becomes a fraction, so 50 is passed as 0.5.
        kickAttack.SetExtraRangeMultiplier(extraRangePercentage / 100);
        // unrelated to attack range, but related to kicking so let's include it here
        kickAttack.SetExtraHazardDamage(extraHazardFlatDmg);
    }

    public override void Unapply(GameplayManager gameplayManager)
    {
        var kickAttack = gameplayManager.Player.Kick;
        
        // Unapply sets both values back to zero, not to the values they had before Apply.
        kickAttack.SetExtraRangeMultiplier(0);
        kickAttack.SetExtraHazardDamage(0);
    }
}
