/*
 * Supplies the grab-specific clash break animation to the clash break base class.
 */
using MibeNo.Animations;

public class GrabClashBreakAction : ClashBreakActionBase
{
    protected override IAnimation GetClashBreakAnimation(CharacterAnimations characterAnimations)
    {
        return characterAnimations.GrabClashBreak;
    }
}
