/*
 * Dash-based enemy attack: a DashAttackLogic component supplies targets, obstacles, the
 * destination and the dash itself. Perform in the base class calls GetTargets, runs the dash in
 * PrePerform and returns the raw hit result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;

namespace EnemySequencesSystem
{
    public class SimpleEnemyDashAttackAction : SimpleEnemyAttackAction<AttackHit.Result>, IDashAttack, IHasUser,
        IMeleeDestructionAttack, IAttackRange
    {
        [UnityEngine.SerializeField] private DashAttackLogic dashAttackLogic;

        public IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(UnityEngine.Vector2 direction)
        {
            return dashAttackLogic.GetObstaclesToDestroy(direction);
        }

        public UnityEngine.Vector3 GetAttackDestination(UnityEngine.Vector2 direction,
            Func<UnityEngine.RaycastHit, bool> isHitValid = null)
        {
            return dashAttackLogic.GetAttackDestination(direction, isHitValid);
        }

        protected override Entity[] GetTargets(UnityEngine.Vector2 direction)
        {
            return dashAttackLogic.GetTargetsInRange(direction);
        }

        /// <summary>
        /// Moves with the chosen targets before the base class resolves the hit.
        /// </summary>
        protected override void PrePerform(UnityEngine.Vector2 direction, Entity[] targets)
        {
            dashAttackLogic.Perform(targets, direction);
        }

        /// <summary>
        /// The result type is the hit result itself, so it is returned unchanged.
        /// </summary>
        protected override AttackHit.Result CreateResult(AttackHit.Result attackHitResult, TimedEvent timedEvent, AttackResponse attackResponse)
        {
            return attackHitResult;
        }

        public bool IsTargetInRange(Entity entity)
        {
            // Checks against the user's current forward direction, not the direction to the
            // player, so the answer depends on facing.
            return dashAttackLogic.GetTargetsInRange(User.transform.forward.TopDown3DTo2D()).Contains(entity);
        }
    }
}
