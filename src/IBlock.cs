/// <summary>
/// Performs a defensive action chosen by a BlockType value.
/// </summary>
public interface IBlock
{
    void Perform(BlockType blockType);
}
