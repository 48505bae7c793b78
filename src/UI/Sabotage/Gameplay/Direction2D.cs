using UnityEngine;

namespace UI.Sabotage.Gameplay
{
    /// <summary>
    /// A direction on the top-down plane, kept as a unit vector; made from any non-zero vector
    /// pointing that way.
    /// </summary>
    public readonly struct Direction2D
    {
        public Vector2 Vector { get; }

        public Direction2D(Vector2 vector)
        {
            Vector = vector.normalized;
        }

        public static implicit operator Direction2D(Vector2 vector) => new Direction2D(vector);
    }
}
