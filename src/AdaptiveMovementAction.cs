/*
 * Picks the character's locomotion each move: it runs freely when no combat is in progress and
 * falls back to a capped walk that also takes a facing direction while combat runs.
 */
using DG.Tweening;
using UnityEngine;

public class AdaptiveMovementAction : MovementAction
{
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;

    /// <summary>
    /// Fraction of the walk's maximum speed used during combat, limited by the inspector range to 0
    /// through 1; for example 0.5 means half speed.
    /// </summary>
    [SerializeField, Range(0, 1)] float walkMaxSpeedPercent = 0.5f;

    public bool CanRun => !CombatManager.CombatInProgress;

    /// <summary>
    /// Resolved through the provider on every access, so CanRun always reads the current combat
    /// manager.
    /// </summary>
    CombatManager CombatManager => combatManagerProvider.Result.GetValue();

    protected override void MoveImplementation(Vector2 topDownDirection, Vector2 topDownFaceDirection)
    {
        if (CanRun)
        {
            characterMovement.Run(topDownDirection);
        }
        else
        {
            characterMovement.Walk(topDownDirection, topDownFaceDirection, walkMaxSpeedPercent);
        }
    }
}
