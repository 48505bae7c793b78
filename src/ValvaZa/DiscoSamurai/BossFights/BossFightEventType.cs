/*
 * Enumerates boss fight event types: none, enemy summons or grenade spawns.
 */
namespace ValvaZa.DiscoSamurai.BossFights
{
    public enum BossFightEventType
    {
        None,
        SummonEnemies,
        SpawnGrenades
    }
}
