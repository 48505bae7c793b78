/*
 * Configures EnemyHoldAttack for an overhead strike. Only a response with OverheadBlock true
 * counts as correct, and a null response does not. It supplies the wind-up, release and follow-up
 * animations, the target's DefaultClashable and StartSwordClash as the clash method.
 */
using UnityEngine;

public class OverheadAttack : EnemyHoldAttack<GuardBrokenAction, ClashLostAction, ClashDefenseFollowUp>
{
    protected override bool CorrectResponse(TimeWindowManager.PlayerResponse playerResponse) => playerResponse?.OverheadBlock == true;

    protected override IClashable GetClashable(GameObject target) => target.GetComponent<DefaultClashable>();

    protected override MibeNo.Animations.IAnimation GetOffenceFollowUpAnimation(CharacterAnimations characterAnimations) => characterAnimations.ClashOffenceFollowUp;

    protected override MibeNo.Animations.IAnimation GetWindUpAnimation(CharacterAnimations characterAnimations) => characterAnimations.OverheadAttackWindUp;

    protected override CharacterAnimations.CustomStateAnimation GetReleaseAnimation(CharacterAnimations characterAnimations) => characterAnimations.OverheadAttackRelease;

    protected override ClashMethod GetClashMethod(ClashManager clashManager) => clashManager.StartSwordClash;
}
