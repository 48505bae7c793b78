/*
 * Abstract asset for an enemy type: subclasses spawn its controller through a spawner and answer
 * capability queries.
 */
using UnityEngine;

public abstract class EnemyDefinition : ScriptableObject
{
    public abstract EnemyController Spawn(IEnemySpawner spawner);
    public abstract bool MightHaveBarrier { get; }

    public abstract bool ContainsAction(EnemySequencesSystem.EnemyActionDefinition actionDefinition);
    public abstract bool CanParryLightAttack();
}
