using UnityEngine;

/// <summary>
/// A grab held over four beats. Only a grab block (the dash-or-jump answer) counts as the right
/// response; it locks both fighters in a grab clash with the grab animations.
/// </summary>
public class GrabAttack : EnemyHoldAttack<GuardBrokenAction, ClashLostAction, GrabClashDefenseFollowUp>
{
    /// <summary>
    /// A null response counts as wrong.
    /// </summary>
    protected override bool CorrectResponse(TimeWindowManager.PlayerResponse playerResponse) => playerResponse?.GrabBlock == true;

    protected override IClashable GetClashable(GameObject target) => target.GetComponent<GrabClashable>();

    protected override MibeNo.Animations.IAnimation GetOffenceFollowUpAnimation(CharacterAnimations characterAnimations) => characterAnimations.GrabClashOffenceFollowUp;

    protected override MibeNo.Animations.IAnimation GetWindUpAnimation(CharacterAnimations characterAnimations) => characterAnimations.GrabAttackWindUp;

    protected override CharacterAnimations.CustomStateAnimation GetReleaseAnimation(CharacterAnimations characterAnimations) => characterAnimations.GrabAttackRelease;

    /// <summary>
    /// Returns the method group so the base attack starts the grab clash when it engages.
    /// </summary>
    protected override ClashMethod GetClashMethod(ClashManager clashManager) => clashManager.StartGrabClash;
}
