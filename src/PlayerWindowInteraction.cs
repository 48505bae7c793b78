/*
 * Mutable holder for a pending parry interaction and a kick target.
 */
using UnityEngine;

public class PlayerWindowInteraction
{
    public TimeWindowPlayerParryInteraction TimeWindowPlayerParryInteraction { get; set; }

    // kick
    public EnemyController EnemyToInterruptByKick { get; set; }
}
