using MibeNo.Animations;

/// <summary>
/// Guard broken by an overhead attack that won its sword clash; plays the broken counter-offence.
/// </summary>
public class GuardBrokenAction : ClashGuardBrokenActionBase
{
    protected override IAnimation GetClashCounterOffenceAnimation(CharacterAnimations characterAnimations)
    {
        return characterAnimations.ClashCounterOffenceBroken;
    }
}
