/// <summary>
/// Enumerates sparring phases, from attacks and blocks through combined attack and block to
/// finished.
/// </summary>
public enum SparringPhase
{
    Attacks,
    Blocks,
    CombineAttackBlock,
    Finished
}
