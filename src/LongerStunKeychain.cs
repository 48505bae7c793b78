/*
 * Keychain that lengthens enemy stuns. While applied, it registers a config action with the enemy
 * spawner that sets each enemy's off-balance duration to stunDuration. The description shows this
 * as a change from a fixed 4 to stunDuration.
 */
using UnityEngine;
using UnityEngine.Localization;

public class LongerStunKeychain : Keychain
{
    [SerializeField] private int stunDuration = 5;

    public override LocalizedString LocalizedDescription => LocalizedStringUtils.AddArguments(
        descriptionLString.CreateLocalizedString(), (
            
            "Value", KeychainsDescriptionsUI.AsChange(
                from: 4,
                to: stunDuration
            )
            
        )
    );

    public override void Apply(GameplayManager gameplayManager)
    {
        // The same method group is passed to register and to unregister. Delegates to the same
        // instance method compare equal, so the unregister call can match the action registered
        // here.
        gameplayManager.EnemySpawner.RegisterConfigAction(ConfigEnemy);
    }
    
    public override void Unapply(GameplayManager gameplayManager)
    {
        gameplayManager.EnemySpawner.UnregisterConfigAction(ConfigEnemy);
    }

    private void ConfigEnemy(EnemyController enemy)
    {
        enemy.Balance.SetOffBalanceDuration(stunDuration);
    }
}
