/*
 * Enumerates grenade spawn sequence steps: spawn or wait.
 */
namespace ValvaZa.DiscoSamurai.BossFights
{
    public enum GrenadesSpawnStepType
    {
        Spawn,
        Wait
    }
}
