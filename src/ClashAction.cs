/*
 * Concrete clash that picks the offence and counter-offence animations from CharacterAnimations
 * for ClashActionBase to play.
 */
using DG.Tweening;
using MibeNo.Animations;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public class ClashAction : ClashActionBase
{
    protected override IAnimation GetCounterOffenceAnimation(CharacterAnimations characterAnimations)
    {
        return characterAnimations.ClashCounterOffence;
    }

    protected override IAnimation GetOffenceAnimation(CharacterAnimations characterAnimations)
    {
        return characterAnimations.ClashOffence;
    }
}
