/*
 * Clash-lost action that uses the character's ClashLostStagger animation.
 */
using MibeNo.Animations;
using UnityEngine;

public class ClashLostAction : ClashLostActionBase
{
    protected override IAnimation GetClashLostStaggerAnimation(CharacterAnimations characterAnimations)
    {
        return characterAnimations.ClashLostStagger;
    }
}
