/*
 * Enemy definition asset that builds a randomized enemy at spawn time. Spawn creates the prefab
 * through the given spawner. It then passes to the instance's EnemyConfigLoader the health,
 * balance and aggression values, a newly rolled combat sequence, an optional rolled set of
 * blockable attacks, and a random model. Every spawn rolls again, so two enemies from the same
 * asset can differ.
 */
using System.Collections.Generic;
using EnemyAISystems;
using EnemySequencesSystem;
using UnityEngine;
using Utility;
using Random = UnityEngine.Random;

[CreateAssetMenu(menuName = "Content/Enemies/Randomized enemy Definition")]
public class RandomizedEnemyDefinition : EnemyDefinition
{
    [field: SerializeField] private EnemyController EnemyPrefab { get; set; }
    [field: SerializeField] public int MaxHealth { get; private set; }
    [field: SerializeField] public int MaxBalance { get; private set; }
    [field: SerializeField] public AggressionLevel AggressionLevel { get; private set; }
    [field: SerializeField] public CharacterModel[] PossibleCharacterModelPrefabs { get; private set; }

    [field: SerializeField, Space]
    private List<EnemyActionDefinition> PossibleActions { get; set; }

    [field: SerializeField] private int ActionsCount { get; set; }
    [field: SerializeField] private bool CanBlock { get; set; }
    public override bool MightHaveBarrier => true;

    public override EnemyController Spawn(IEnemySpawner spawner)
    {
        var enemyController = spawner.Spawn(EnemyPrefab);
        var enemyConfigLoader = enemyController.GetComponent<EnemyConfigLoader>();

        enemyConfigLoader.SetMaxHealth(MaxHealth);
        enemyConfigLoader.SetMaxBalance(MaxBalance);
        enemyConfigLoader.SetAggressionLevel(AggressionLevel);
        enemyConfigLoader.SetCombatSequence(GenerateCombatSequence());
        // When CanBlock is false, SetBlockableAttacks is never called, and the loader keeps
        // whatever it already holds.
        if (CanBlock)
        {
            enemyConfigLoader.SetBlockableAttacks(GenerateBlockableAttacks());
        }

        enemyConfigLoader.SetModel(PossibleCharacterModelPrefabs.RandomElement(), false);

        return enemyController;
    }

    public override bool ContainsAction(EnemyActionDefinition actionDefinition)
    {
        return PossibleActions.Contains(actionDefinition);
    }

    public override bool CanParryLightAttack()
    {
        return true;
    }

    private List<EnemyActionDefinition> GenerateCombatSequence()
    {
        var result = new List<EnemyActionDefinition>();
        // Picks are made with repetition. Example: ActionsCount 3 with possible actions A and B
        // can give A, A, B. A count of zero or less gives an empty sequence.
        for (var i = 0; i < ActionsCount; i++)
        {
            result.Add(PossibleActions.RandomElement());
        }

        return result;
    }

    private List<AttackType> GenerateBlockableAttacks()
    {
        var result = new List<AttackType>();
        // Each attack type is added on its own roll, with an even chance. All four are missed with
        // a chance of one in sixteen, so an enemy that can block may still get an empty list.
        if (Random.value > 0.5f) result.Add(AttackType.Light);
        if (Random.value > 0.5f) result.Add(AttackType.Heavy);
        if (Random.value > 0.5f) result.Add(AttackType.Shoot);
        if (Random.value > 0.5f) result.Add(AttackType.Kick);
        return result;
    }
}
