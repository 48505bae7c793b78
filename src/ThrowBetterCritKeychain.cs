/*
 * Keychain that sets the throw power's crit multiplier while applied and clears it in Unapply. The
 * description shows the change from a fixed 2x baseline.
 */
using UnityEngine;
using UnityEngine.Localization;

public class ThrowBetterCritKeychain : Keychain
{
    [SerializeField] private float critDamageMultiplier = 3f;

    public override LocalizedString LocalizedDescription => LocalizedStringUtils.AddArguments(
        descriptionLString.CreateLocalizedString(), (
            
            "Value", KeychainsDescriptionsUI.AsChange(
                MultiplierToDisplay(2f),
                MultiplierToDisplay(critDamageMultiplier)
            ) 
        )
    );

    /// <summary>
    /// The multiplier becomes a rounded percentage: 3 shows as "300%" and 2 as "200%".
    /// </summary>
    private string MultiplierToDisplay(float value) => Mathf.RoundToInt(value * 100) + "%";
    
    public override void Apply(GameplayManager gameplayManager)
    {
        gameplayManager.Player.ThrowPower.SetCritMultiplier(critDamageMultiplier);
    }

    public override void Unapply(GameplayManager gameplayManager)
    {
        gameplayManager.Player.ThrowPower.ClearCritMultiplier();
    }
}
