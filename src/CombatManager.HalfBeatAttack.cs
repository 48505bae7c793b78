/*
 * Holds the data for attacks resolved on the half beat. HalfBeatAttack pairs an attacker with a
 * callback that turns the player's response into a HalfBeatAttackResult; CombatManager invokes
 * those callbacks in PerformRegisteredHalfBeatAttacks and then discards them. HalfBeatAttackResult
 * is an immutable outcome, also produced by half-beat light attacks through
 * PerformRegisteredParryableAttacks.
 */
using System;
using UnityEngine;

public partial class CombatManager
{
    private class HalfBeatAttack
    {
        public GameObject User { get; }
        public Func<AttackResponse, HalfBeatAttackResult> AttackAction { get; }
        public TimedEvent MainAttackTimedEvent { get; }
        public HalfBeatAttack(GameObject user, Func<AttackResponse, HalfBeatAttackResult> attackAction, TimedEvent mainAttackTimedEvent)
        {
            User = user;
            AttackAction = attackAction;
            MainAttackTimedEvent = mainAttackTimedEvent;
        }
    }

    public class HalfBeatAttackResult
    {
        public GameObject User { get; }
        public bool Blocked { get; }
        public bool HitConnected { get; }
        public AttackType AttackType { get; }
        public bool DealtDamage { get; }

        public HalfBeatAttackResult(GameObject user, bool blocked, bool hitConnected, AttackType attackType, bool dealtDamage)
        {
            User = user;
            Blocked = blocked;
            HitConnected = hitConnected;
            AttackType = attackType;
            DealtDamage = dealtDamage;
        }
    }
}
