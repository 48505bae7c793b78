/*
 * Wraps caller-supplied delegates as an IRangedDestructibleAttack, forwarding Perform, the range
 * and response checks, and kick interrupts to them. Unlike the melee variant it has no obstacle
 * query. CombatManager.PerformRegisteredRangedAttacks calls Perform directly and returns its
 * AttackResult unchanged.
 */
using EnemySequencesSystem;
using System;
using UnityEngine;

public partial class CombatManager
{
    public class CustomRangedDestructibleAttack : IRangedDestructibleAttack
    {
        public Action<AttackResponse> OnResponse { get; private set; }
        public Action OnPass { get; private set; }
        public GameObject User { get; private set; }
        public AttackType AttackType { get; }
        private readonly Func<TimedEvent, bool, AttackResponse, double, IRangedDestructibleAttack.AttackResult> performAttack;
        private readonly Func<Entity, bool> isTargetInRange;
        private readonly Func<AttackResponse, bool> isAttackResponseCorrect;
        private readonly Action<TimedEvent> interruptAtEvent;

        /// <summary>
        /// The parameter order differs from the melee constructor: here attackType comes after
        /// isTargetInRange. Only interruptAtEvent may be null.
        /// </summary>
        public CustomRangedDestructibleAttack(GameObject user, Func<TimedEvent, bool, AttackResponse, double, IRangedDestructibleAttack.AttackResult> performAttack, Func<Entity, bool> isTargetInRange, AttackType attackType, Func<AttackResponse, bool> isAttackResponseCorrect, Action<TimedEvent> interruptAtEvent)
        {
            User = user;
            this.performAttack = performAttack;
            this.isTargetInRange = isTargetInRange;
            AttackType = attackType;
            this.isAttackResponseCorrect = isAttackResponseCorrect;
            this.interruptAtEvent = interruptAtEvent;
        }

        public IRangedDestructibleAttack.AttackResult Perform(TimedEvent timedEvent, bool playerPerformedInput, AttackResponse attackResponse, double time)
            => performAttack.Invoke(timedEvent, playerPerformedInput, attackResponse, time);

        public bool IsTargetInRange(Entity target)
        {
            return isTargetInRange.Invoke(target);
        }

        public bool IsResponseCorrect(AttackResponse attackResponse)
        {
            return isAttackResponseCorrect.Invoke(attackResponse);
        }

        public bool IsRanged()
        {
            return true;
        }

        /// <summary>
        /// CombatManager.InterruptEnemyWithKick calls this only when the kicked enemy has no
        /// registered light attack or hold routine. A null delegate makes the call a no-op.
        /// </summary>
        public void InterruptByKick(TimedEvent timedEvent)
        {
            interruptAtEvent?.Invoke(timedEvent);
        }
    }
}
