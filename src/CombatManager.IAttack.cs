/*
 * Declares the contracts CombatManager uses to drive enemy attacks that can also destroy
 * obstacles. IAttack holds the queries shared by the melee and ranged kinds, and
 * registeredAttackTypes and EnemyHasRegisteredAttack work with it. The two derived interfaces add
 * response and pass callbacks, a Perform call for one timed event and an interrupt entry point.
 * Each derived interface has its own nested result type.
 */
using EnemySequencesSystem;
using System.Collections.Generic;
using UnityEngine;

public partial class CombatManager
{
    public interface IAttack : IHasAttackType
    {
        GameObject User { get; }
        bool IsTargetInRange(Entity target);
        bool IsResponseCorrect(AttackResponse attackResponse);
        bool IsRanged();
    }

    public interface IMeleeDestructibleAttack : IAttack, IHasAttackType
    {
        /// <summary>
        /// Redeclares User, hiding IAttack.User; one public User property on an implementing class
        /// satisfies both.
        /// </summary>
        GameObject User { get; }
        System.Action<AttackResponse> OnResponse { get; }
        System.Action OnPass { get; }
        IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(Vector2 direction);
        IMeleeDestructibleAttack.AttackResult Perform(TimedEvent timedEvent, bool playerPerformedInput, AttackResponse attackResponse, double time);
        void InterruptAtEvent(TimedEvent timedEvent);

        /// <summary>
        /// Carries only the hits. CombatManager wraps them in its own result, with an empty
        /// executed-target list and the double-attack flag off.
        /// </summary>
        public class AttackResult
        {
            public IReadOnlyList<TargetHit> TargetHits { get; }
            public AttackResult(IReadOnlyList<TargetHit> targetHits)
            {
                TargetHits = targetHits;
            }
        }
    }

    public interface IRangedDestructibleAttack : IAttack, IHasAttackType
    {
        GameObject User { get; }
        System.Action<AttackResponse> OnResponse { get; }
        System.Action OnPass { get; }
        IRangedDestructibleAttack.AttackResult Perform(TimedEvent timedEvent, bool playerPerformedInput, AttackResponse attackResponse, double time);
        void InterruptByKick(TimedEvent timedEvent);

        public class AttackResult
        {
            public EnemyController User { get; }
            public DestructibleBehaviour HitObstacle { get; }
            public ExplosiveBehaviour HitExplosiveObstacle { get; }
            public IReadOnlyList<TargetHit> TargetHits { get; }
            public bool IsPartOfDoubleAttack { get; }

            /// <summary>
            /// isPartOfDoubleAttack defaults to false when omitted.
            /// </summary>
            public AttackResult(EnemyController user, DestructibleBehaviour hitObstacle, ExplosiveBehaviour hitExplosiveObstacle, IReadOnlyList<TargetHit> targetHits, bool isPartOfDoubleAttack = false)
            {
                User = user;
                HitObstacle = hitObstacle;
                HitExplosiveObstacle = hitExplosiveObstacle;
                TargetHits = targetHits;
                IsPartOfDoubleAttack = isPartOfDoubleAttack;
            }
        }
    }


}
