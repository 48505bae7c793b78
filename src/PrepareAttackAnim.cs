/*
 * Plays a left or right light-attack preparation animation when an enemy attack is prepared;
 * performing the attack does nothing here.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrepareAttackAnim : MonoBehaviour, IEnemyAttackComponent, IAttackLifeCycleComponent
{
    public GameObject User { get; set; }
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private PrepareAnimationType animationType;

    public void OnPerform(IReadOnlyList<Entity> targets)
    {
    }

    public void Prepare(TimedEvent timedEvent)
    {
        // The enum has only Left and Right, so each prepare plays exactly one of the two
        // animations.
        if (animationType == PrepareAnimationType.Left)
        {
            characterAnimations.LightAttackPrepareLeft.Play();
        }
        else if (animationType == PrepareAnimationType.Right)
        {
            characterAnimations.LightAttackPrepareRight.Play();
        }
    }

    private enum PrepareAnimationType
    {
        Left,
        Right,
    }
}
