/*
 * Decides whether this enemy parries an incoming attack. The returned predicate accepts an attack
 * type only if it is in the blockable list and the enemy is active, not stunned, and idle (unless
 * AlwaysParry is set).
 */
using System.Collections.Generic;
using System.Linq;
using EnemySequencesSystem;
using UnityEngine;

public class EnemyAttackResponder : MonoBehaviour, IAttackResponder
{
    [SerializeField]
    private List<AttackType> blockableAttacks;

    [SerializeField]
    private EnemySequenceController sequenceController;

    [SerializeField]
    private Stun stun;

    public bool Active { get; set; } = true;
    public bool AlwaysParry { get; set; } = false;

    public void SetBlockableAttacks(List<AttackType> blockableAttacks)
    {
        // Copies the list, so later edits to the caller's list do not change what is blocked.
        this.blockableAttacks = new List<AttackType>(blockableAttacks);
    }

    public AttackResponse GetAttackResponse()
    {
        // Evaluated once, so the predicate keeps the state from this call. AlwaysParry bypasses
        // only the idle check.
        bool unableToParry = !this.Active
                        || this.stun.IsInProgress()
                        || (!this.AlwaysParry && !this.sequenceController.CurrentActionIsIdle());
            
        return new AttackResponse(
            this.gameObject,
            attackType => !unableToParry && this.blockableAttacks.Any(x => x == attackType),
            false,
            null);
    }
}
