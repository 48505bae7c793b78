/*
 * Keychain that adds a flat damage bonus to every light combo attack and to the heavy attack while
 * the player's health is below a percentage threshold. The bonus is re-evaluated on each health
 * change. Unapply unsubscribes from health changes and clears the overrides.
 */
using UnityEngine;
using UnityEngine.Localization;

public class LowHealthDmgBoostKeychain : Keychain
{
    [SerializeField] private int healthPercentThreshold = 50;
    [SerializeField] private int dmgBonus = 1;

    public override LocalizedString LocalizedDescription => LocalizedStringUtils.AddArguments(
        descriptionLString.CreateLocalizedString(),
        ("DamageValue", KeychainsDescriptionsUI.AsValue("+" + dmgBonus.ToString())),
        ("HealthValue", KeychainsDescriptionsUI.AsValue($"<{healthPercentThreshold}%"))
    );

    public override void Apply(GameplayManager gameplayManager)
    {
        var entity = gameplayManager.Player.Entity;
        entity.OnHealthChange += UpdateDamageBonus;
        // Evaluated now as well as on every health change, since changing keychains unapplies
        // (clearing the bonus) and re-applies a keychain that stays equipped.
        UpdateDamageBonus();
    }

    public override void Unapply(GameplayManager gameplayManager)
    {
        var entity = gameplayManager.Player.Entity;
        entity.OnHealthChange -= UpdateDamageBonus;

        foreach (var lightAttack in gameplayManager.Player.LightAttackCombo.ComboAttacks)
            lightAttack.ClearDamageOverride();

        gameplayManager.Player.HeavyAttack.ClearDamageOverride();
    }
    
    private void UpdateDamageBonus()
    {
        // The handler takes no parameters, so it fetches GameplayManager through the singleton
        // instead of using the one passed to Apply.
        var gameManager = Singleton<GameplayManager>.GetInstance();
        // The float cast comes before the division so integer health doesn't truncate: 3 of 10
        // gives 30, not 0.
        var healthPercent = (float) gameManager.Player.Entity.CurrentHealth / gameManager.Player.Entity.MaxHealth * 100;
        
        // if one-shot mode was activated
        var oneShotForcefullyOn = gameManager.Player.Entity.MaxHealth == 1;
        
        // && binds tighter than ||, so the bonus applies when health is strictly below the
        // threshold or max health is 1. With a threshold of 50, 4/10 (40%) is boosted, 5/10 (50%)
        // is not, and 1/1 (100%) is boosted.
        if (healthPercent < healthPercentThreshold && 
            !Mathf.Approximately(healthPercent, healthPercentThreshold) ||
            oneShotForcefullyOn)
        {
            foreach (var lightAttack in gameManager.Player.LightAttackCombo.ComboAttacks)
                lightAttack.OverrideDamage(lightAttack.InitialDamage + dmgBonus);

            gameManager.Player.HeavyAttack.OverrideDamage(gameManager.Player.HeavyAttack.InitialDamage + dmgBonus);
        }
        else
        {
            foreach (var lightAttack in gameManager.Player.LightAttackCombo.ComboAttacks)
                lightAttack.ClearDamageOverride();
            
            gameManager.Player.HeavyAttack.ClearDamageOverride();
        }
    }
}
