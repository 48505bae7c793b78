/*
 * Defines a boss enemy asset that spawns one fixed prefab and configures it through its
 * EnemyConfigLoader. It sets the model, makes every attack type blockable, sets close-distance
 * aggression and marks it as a boss. It reports no barrier and no sequence actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Content/Enemies/Boss Definition")]
public class BossEnemyDefinition : EnemyDefinition
{
    [field: SerializeField]
    private EnemyController EnemyPrefab { get; set; }

    [field: SerializeField]
    private CharacterModel CharacterModelPrefab { get; set; }

    public override bool MightHaveBarrier => false;

    public override EnemyController Spawn(IEnemySpawner spawner)
    {
        var boss = spawner.Spawn(EnemyPrefab);
        var configLoader = boss.GetComponent<EnemyConfigLoader>();
        configLoader.SetModel(CharacterModelPrefab);
        // The list holds every AttackType value, so the boss can block all of them.
        configLoader.SetBlockableAttacks(GetBlockableAttacks());
        configLoader.SetAggressionLevel(EnemyAISystems.AggressionLevel.CloseDistance);
        configLoader.MarkAsBoss();
        return boss;
    }

    public override bool ContainsAction(EnemySequencesSystem.EnemyActionDefinition actionDefinition)
    {
        // Answers false for every action definition passed in.
        return false;
    }

    public override bool CanParryLightAttack()
    {
        // This is always true while AttackType defines Light, because the list holds every enum
        // value.
        return GetBlockableAttacks().Contains(AttackType.Light);
    }

    private List<AttackType> GetBlockableAttacks()
    {
        // Builds a new list of all AttackType values on each call.
        return Enum.GetValues(typeof(AttackType))
            .Cast<AttackType>()
            .ToList();
    }
}
