/// <summary>
/// The answer to a sweep: a parry with a jump block, which only a sweep attack accepts. Like the
/// parry, it is blocked only by high-priority actions and interrupts the rest.
/// </summary>
public class SweepParryAction : ParryAction
{
    protected override BlockType BlockType => BlockType.Jump;
}
