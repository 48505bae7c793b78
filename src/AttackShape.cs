/*
 * Base for attack shapes that report the living entities in range for a given direction.
 * Subclasses supply the query, and each shape also acts as its own value provider. IAttackShapeCtr
 * wraps the interface in an IUnifiedContainer.
 */
using System.Linq;
using UnityEngine;
using Utility;
using Assets.IUnified;

[System.Serializable]
public class IAttackShapeCtr : IUnifiedContainer<IAttackShape> { }

public abstract class AttackShape : MonoBehaviour, IValueProvider<AttackShape>, IAttackShape
{
    [SerializeField]
    private bool isRanged;

    public abstract Entity[] GetTargetsInRange(Vector3 attackDirection);

    public bool InRange(Entity target, Vector3 attackDirection)
    {
        // Runs the full range query and then searches the result, so each call costs a complete
        // query.
        return GetTargetsInRange(attackDirection).Contains(target);

    }

    public AttackShape GetValue()
    {
        return this;
    }

    /// <summary>
    /// Excludes null entities and entities with health at or below zero.
    /// </summary>
    protected bool EntityIsAlive(Entity entity) => entity != null && entity.CurrentHealth > 0;

    public bool IsRanged()
    {
        return isRanged;
    }
}
