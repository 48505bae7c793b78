/*
 * Configures a freshly spawned enemy from fixed inspector settings. Spawn first checks the model
 * list, then has the spawner create the prefab. It passes health and balance for the current
 * difficulty, aggression, the fixed action sequence, blockable attack types, barrier and death
 * drops to the instance's config loader. Only the model is picked at random on each spawn.
 * ContainsAction and CanParryLightAttack answer from the same serialized fields that Spawn uses.
 */
using System;
using System.Collections.Generic;
using EnemyAISystems;
using EnemySequencesSystem;
using UnityEngine;
using Utility;

/// <summary>
/// Enemy with a fixed action sequence whose health and balance depend on the difficulty level.
/// </summary>
[CreateAssetMenu(menuName = "Content/Enemies/Definition")]
public class RegularEnemyDefinition : EnemyDefinition
{
    /// <summary>
    /// Read both by MightHaveBarrier and by SetBarrier in Spawn, so the reported and applied
    /// barrier always agree.
    /// </summary>
    [Space(10)]
    [SerializeField] private bool hasBarrier;
    [Space(10)]
    [SerializeField] private bool dropGrenadeOnDeath;
    [Space(10)]
    [SerializeField] private Throwable[] throwablesDroppedOnDeathPool;
    [SerializeField] private bool allowAttacksWhenOthersFight;
    
    [Space(10)]
    [SerializeField] private List<EnemyActionDefinition> actionsSequence;
    public IReadOnlyList<EnemyActionDefinition> ActionsSequence => actionsSequence;

    [field: SerializeField] private EnemyController EnemyPrefab { get; set; }

    [field: SerializeField] public DifficultyBasedField<int> MaxHealth { get; private set; }
    [field: SerializeField] public DifficultyBasedField<int> MaxBalance { get; private set; }
    [field: SerializeField] public AggressionLevel AggressionLevel { get; private set; }
    [field: SerializeField] public CharacterModel[] PossibleCharacterModelPrefabs { get; private set; }
    /// <summary>
    /// Each flag adds one attack type in GetBlockableAttacks; the light flag also answers
    /// CanParryLightAttack.
    /// </summary>
    [field: SerializeField] public bool CanBlockLightAttacks { get; private set; }
    [field: SerializeField] public bool CanBlockHeavyAttacks { get; private set; }
    [field: SerializeField] public bool CanBlockShootAttacks { get; private set; }
    [field: SerializeField] public bool CanBlockKickAttacks { get; private set; }

    public override bool MightHaveBarrier => hasBarrier;

    public override EnemyController Spawn(IEnemySpawner spawner)
    {
        // Throws before anything is spawned if there are no models, because RandomElement needs at
        // least one.
        Validate(this);
        
        var enemyController = spawner.Spawn(EnemyPrefab);
        var enemyConfigLoader = enemyController.GetComponent<EnemyConfigLoader>();

        // Difficulty is read at spawn time, so changing it later affects only enemies spawned
        // afterwards.
        enemyConfigLoader.SetMaxHealth(MaxHealth.GetValue(GlobalSettings.DifficultyLevel));
        enemyConfigLoader.SetMaxBalance(MaxBalance.GetValue(GlobalSettings.DifficultyLevel));
        enemyConfigLoader.SetAggressionLevel(AggressionLevel);
        enemyConfigLoader.SetCombatSequence(ActionsSequence);
        // Always set, even when every flag is off and the list is empty.
        enemyConfigLoader.SetBlockableAttacks(GetBlockableAttacks());
        enemyConfigLoader.SetAllowAttacksWhenOthersFight(allowAttacksWhenOthersFight);
        // An empty pool is skipped, so the loader keeps its own default.
        if (throwablesDroppedOnDeathPool.Length != 0)
        {
            enemyConfigLoader.SetThrowablesDroppedOnDeathPool(throwablesDroppedOnDeathPool);
        }
        // When false the setter is not called, so the loader keeps whatever default it has.
        if (dropGrenadeOnDeath)
        {
            enemyConfigLoader.SetDropGrenadeOnDeath();
        }

        enemyConfigLoader.SetBarrier(hasBarrier);

        var model = PossibleCharacterModelPrefabs.RandomElement();
        // The model's death type decides both the hologram flag and the death type set next.
        enemyConfigLoader.SetModel(model, model.DeathType == EnemyDeathType.Hologram);
        enemyConfigLoader.SetDeathType(model.DeathType);
        return enemyController;
    }

    public override bool ContainsAction(EnemyActionDefinition actionDefinition)
    {
        // Matches against the fixed sequence; an action listed more than once still just gives
        // true.
        return actionsSequence.Contains(actionDefinition);
    }

    public override bool CanParryLightAttack()
    {
        return CanBlockLightAttacks;
    }

    private List<AttackType> GetBlockableAttacks()
    {
        // With all four flags on this gives Light, Heavy, Shoot, Kick in that order; with none it
        // is empty.
        var result = new List<AttackType>();
        if (CanBlockLightAttacks) result.Add(AttackType.Light);
        if (CanBlockHeavyAttacks) result.Add(AttackType.Heavy);
        if (CanBlockShootAttacks) result.Add(AttackType.Shoot);
        if (CanBlockKickAttacks) result.Add(AttackType.Kick);
        return result;
    }

    /// <summary>
    /// Only the model array is checked, so an empty action sequence passes.
    /// </summary>
    private void Validate(RegularEnemyDefinition enemyDefinition)
    {
        if (enemyDefinition.PossibleCharacterModelPrefabs.Length == 0)
        {
            throw new Exception("Enemy definition " + enemyDefinition.name + " doesn't have assigned model");
        }
    }
}
