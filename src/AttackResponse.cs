/*
 * Holds one target's answer to an incoming attack: the responding object, whether it dodged, and
 * functions that decide which attack types it blocks or deflects. AttackHit asks each target for
 * one and resolves the hit from it.
 */
using System;
using UnityEngine;

public class AttackResponse
{
    private Func<AttackType, bool> canBlockAttackType;
    private Func<AttackType, bool> canDeflectAttackType;

    public GameObject Blocker { get; }

    /// <summary>
    /// When true, AttackHit plays no player parry and costs the attacker no balance, even if the
    /// response is correct.
    /// </summary>
    public bool Dodge { get; }

    public AttackResponse(GameObject blocker, Func<AttackType, bool> canBlockAttackType, bool dodge = false, Func<AttackType, bool> canDeflectAttackType = null)
    {
        Blocker = blocker;
        this.canBlockAttackType = canBlockAttackType;
        this.Dodge = dodge;
        this.canDeflectAttackType = canDeflectAttackType;
    }

    /// <summary>
    /// Throws if built without a block function; a missing deflect function just means no
    /// deflection.
    /// </summary>
    public bool CanBlockAttackType(AttackType attackType) => canBlockAttackType.Invoke(attackType);
    public bool CanDeflectAttackType(AttackType attackType) => canDeflectAttackType?.Invoke(attackType) ?? false;
}
