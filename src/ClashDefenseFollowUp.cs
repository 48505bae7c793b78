/*
 * Supplies the ClashCounterOffenceFollowUp animation for ClashDefenseFollowUpBase to play.
 */
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public class ClashDefenseFollowUp : ClashDefenseFollowUpBase
{
    protected override CharacterAnimations.TimeControlledCustomStateAnimation GetCounterOffenceFollowUpAnimation(CharacterAnimations characterAnimations)
    {
        return characterAnimations.ClashCounterOffenceFollowUp;
    }
}
