/// <summary>
/// Six kinds of attack: light, heavy, unblockable, sweep, kick, shoot.
/// </summary>
public enum AttackType
{
    Light,
    Heavy,
    Unblockable,
    Sweep,
    Kick,
    Shoot
}
