/*
 * Gives a dash attack's world destination from a 2D direction; the optional predicate accepts or
 * rejects raycast hits.
 */
using System;
using UnityEngine;

public interface IDashAttack : IHasUser
{
    Vector3 GetAttackDestination(Vector2 direction, Func<RaycastHit, bool> isHitValid = null);
}
