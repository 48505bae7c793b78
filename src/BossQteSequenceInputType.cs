/// <summary>
/// Sequence inputs with explicit values in tens; held attacks share 20–23.
/// </summary>
public enum BossQteSequenceInputType
{
    None = 0,
    RegularAttack = 10,
    HoldAttack_1xHalf = 20,
    HoldAttack_2xHalf = 21,
    HoldAttack_3xHalf = 22,
    HoldAttack_4xHalf = 23,
    Kick = 30,
    Shot = 40,
}
