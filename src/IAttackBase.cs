using MibeNo.CharacterActionsSystem;
using UnityEngine;

/// <summary>
/// Shared contract of attacks and the enemy wrappers that forward to them.
/// </summary>
public interface IAttackBase : ITimedAction
{
    public GameObject User { get; }
    public System.Action OnFinished { get; set; }

    // attack can always interrupt ability that is already in progress
    public bool CanInterrupt { get;  }

    public bool IsResponseCorrect(AttackResponse attackResponse);
    public bool InRange(Entity target);
    /// <summary>
    /// The direction argument is ignored by this default; the single-argument check is used instead.
    /// </summary>
    public bool InRange(Entity target, Vector3 direction) => InRange(target);

    // should be only available from polymorphic logic instances, not from the container
    public bool IsRanged();
    
    public void Cancel();
}
