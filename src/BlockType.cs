/// <summary>
/// Five defensive responses: light or heavy block, dodge, jump, or none.
/// </summary>
public enum BlockType
{
    Light,
    Heavy,
    Dodge,
    Jump,
    None
}
