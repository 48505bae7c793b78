/*
 * Supplies the ClashBreak animation for ClashBreakActionBase to play.
 */
using DG.Tweening;
using MibeNo.Animations;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public class ClashBreakAction : ClashBreakActionBase
{
    protected override IAnimation GetClashBreakAnimation(CharacterAnimations characterAnimations)
    {
        return characterAnimations.ClashBreak;
    }
}
