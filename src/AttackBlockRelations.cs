/// <summary>
/// Decides whether a block type counters an attack type. A sweep is countered only by a jump, and
/// this is checked before dodge, so dodging a sweep fails. A dodge counters every other listed
/// type. Light and shoot need a light block, heavy needs a heavy block, unblockable always fails,
/// and unlisted attack types throw.
/// </summary>
public static class AttackBlockRelations
{
    public static bool IsBlockTypeCorrect(AttackType attackType, BlockType blockType)
    {
        if (attackType == AttackType.Sweep)
        {
            return blockType == BlockType.Jump;
        }

        if (blockType == BlockType.Dodge)  // always successful
        {
            return true;
        }

        if (attackType == AttackType.Light)
        {
            return blockType == BlockType.Light;
        }

        if (attackType == AttackType.Heavy)
        {
            return blockType == BlockType.Heavy;
        }

        if (attackType == AttackType.Shoot)
        {
            return blockType == BlockType.Light;
        }

        if (attackType == AttackType.Unblockable)
        {
            return false;
        }

        throw new System.NotImplementedException($"Attack type: {attackType}, Block type: {blockType}");
    }
}
