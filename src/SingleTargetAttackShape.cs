/*
 * Narrows the cone's targets to one entity. OrderBy is stable, so the later sort on living state
 * becomes the primary key, and a living target nearest in horizontal angle to the attack direction
 * wins over any dead one.
 */
using System.Linq;
using MibeNo.Utility;
using UnityEngine;

public class SingleTargetAttackShape : ConeAttackShape, IAttackHitResult
{
    public override Entity[] GetTargetsInRange(Vector3 attackDirection)
    {
        return base.GetTargetsInRange(attackDirection)
            .OrderBy(target => Vector3.Angle(attackDirection.OnlyXZ(0), (target.transform.position - transform.position).OnlyXZ(0)))
            .OrderBy(x => x.CurrentHealth > 0 ? 0 : 1)
            .Take(1)
            .ToArray();
    }

    public void OnHitResult(System.Collections.Generic.IReadOnlyList<TargetHit> targetHits, bool useHitFX)
    {
    }
}
