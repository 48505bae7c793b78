/*
 * Immutable record of one attack: who attacked, every per-target hit outcome, the entities
 * executed, and whether it belongs to a double attack. The constructor sets all of these once.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackResult
{
    public GameObject Attacker { get; }

    // All potentially hit targets. Their effect may not be actually played.
    public IReadOnlyList<TargetHit> TargetHits { get; }
    public IReadOnlyList<Entity> ExecutedTargets { get; }
    public bool IsPartOfDoubleAttack { get; }

    public AttackResult(GameObject attacker, IReadOnlyList<TargetHit> targetHits, IReadOnlyList<Entity> executedTargets, bool isPartOfDoubleAttack = false)
    {
        Attacker = attacker;
        TargetHits = targetHits;
        ExecutedTargets = executedTargets;
        IsPartOfDoubleAttack = isPartOfDoubleAttack;
    }
}
