/*
 * Carries a parry direction, set once by the constructor.
 */
using UnityEngine;

public class TimeWindowPlayerParryInteraction
{
    public Vector2 Direction { get; }

    public TimeWindowPlayerParryInteraction(Vector2 direction)
    {
        this.Direction = direction;
    }
}
