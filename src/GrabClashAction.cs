/*
 * Supplies the grab-specific offence and counter-offence animations that the clash base class asks
 * for.
 */
using MibeNo.Animations;
using UnityEngine;

public class GrabClashAction : ClashActionBase
{
    [SerializeField]
    private CharacterModel characterModel;

    protected override IAnimation GetCounterOffenceAnimation(CharacterAnimations characterAnimations)
    {
        return characterAnimations.GrabClashCounterOffence;
    }

    protected override IAnimation GetOffenceAnimation(CharacterAnimations characterAnimations)
    {
        return characterAnimations.GrabClashOffence;
    }
}
