/// <summary>
/// Holds a bool value with no change event of its own.
/// </summary>
public class BoolGameplayStat : GameplayStat<bool>
{
}
