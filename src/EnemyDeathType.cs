/// <summary>
/// Two ways an enemy can die: regular or as a hologram.
/// </summary>
public enum EnemyDeathType
{
    Regular,
    Hologram
}
