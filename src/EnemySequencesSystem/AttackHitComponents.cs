/*
 * Forwards a hit result, with its list of hit targets and the effect flag, to every gathered
 * hit-result component.
 */
using System.Collections.Generic;

namespace EnemySequencesSystem
{
    public class AttackHitComponents : AttackComponentsCollection<IAttackHitResult>
    {
        public void OnHitResult(IReadOnlyList<TargetHit> hitTargets, bool useHitFX)
        {
            PerformOnAll(x => x.OnHitResult(hitTargets, useHitFX));
        }
    }
}
