/// <summary>
/// Two stances a character model can take: sword or rifle.
/// </summary>
public enum CharacterModelStance
{
    Sword,
    Rifle
}
