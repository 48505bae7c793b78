/*
 * Enumerates per-lane race row contents: clear, obstacle, jump or enemy.
 */
namespace ValvaZa.DiscoSamurai.Racing
{
    public enum RaceRowLaneConfig
    {
        Clear,
        Obstacle,
        Jump,
        Enemy
    }
}
