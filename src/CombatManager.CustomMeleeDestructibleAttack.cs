/*
 * Adapts caller-supplied delegates into an IMeleeDestructibleAttack, so a melee attack can be
 * described without a class of its own. Each query and action forwards straight to the matching
 * delegate, and the object keeps nothing beyond what the constructor stores.
 * CombatManager.PerformRegisteredMeleeAttacks first calls GetObstaclesToDestroy with the user's
 * facing direction and destroys the obstacles it returns. Only then does it call Perform, so on
 * each beat the obstacle delegate runs before the attack delegate.
 */
using EnemySequencesSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class CombatManager
{
    public class CustomMeleeDestructibleAttack : IMeleeDestructibleAttack
    {
        public Action<AttackResponse> OnResponse { get; private set; }
        public Action OnPass { get; private set; }
        public GameObject User { get; private set; }
        public AttackType AttackType { get; }
        private readonly Func<TimedEvent, bool, AttackResponse, double, IMeleeDestructibleAttack.AttackResult> performAttack;
        private readonly Func<Entity, bool> isTargetInRange;
        private readonly Func<Vector2, IReadOnlyList<IDestructibleObject>> getObstaclesToDestroy;
        private readonly Func<AttackResponse, bool> isAttackResponseCorrect;
        private readonly Action<TimedEvent> interruptAtEvent;

        /// <summary>
        /// Every delegate except interruptAtEvent is invoked without a null check, so those must be
        /// non-null. interruptAtEvent may be null, and interrupts then do nothing.
        /// </summary>
        public CustomMeleeDestructibleAttack(GameObject user, AttackType attackType, Func<TimedEvent, bool, AttackResponse, double, IMeleeDestructibleAttack.AttackResult> performAttack, Func<Entity, bool> isTargetInRange, Func<Vector2, IReadOnlyList<IDestructibleObject>> getObstaclesToDestroy, Func<AttackResponse, bool> isAttackResponseCorrect, Action<TimedEvent> interruptAtEvent)
        {
            User = user;
            AttackType = attackType;
            this.performAttack = performAttack;
            this.isTargetInRange = isTargetInRange;
            this.getObstaclesToDestroy = getObstaclesToDestroy;
            this.isAttackResponseCorrect = isAttackResponseCorrect;
            this.interruptAtEvent = interruptAtEvent;
        }

        public IMeleeDestructibleAttack.AttackResult Perform(TimedEvent timedEvent, bool playerPerformedInput, AttackResponse attackResponse, double time)
            => performAttack.Invoke(timedEvent, playerPerformedInput, attackResponse, time);

        public IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(Vector2 direction)
            => getObstaclesToDestroy.Invoke(direction);

        public bool IsTargetInRange(Entity target)
        {
            return isTargetInRange.Invoke(target);
        }

        public bool IsResponseCorrect(AttackResponse attackResponse)
        {
            return isAttackResponseCorrect.Invoke(attackResponse);
        }

        /// <summary>
        /// Always false; the ranged counterpart returns true.
        /// </summary>
        public bool IsRanged()
        {
            return false;
        }

        /// <summary>
        /// Reached from CombatManager.InterruptEnemyWithKick only when no light attack, hold
        /// routine or ranged attack of the kicked enemy matched first.
        /// </summary>
        public void InterruptAtEvent(TimedEvent timedEvent)
        {
            this.interruptAtEvent?.Invoke(timedEvent);
        }
    }
}
