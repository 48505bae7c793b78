/*
 * Carries the direction of a background switch. City and parallax backgrounds treat a zero vector
 * as a switch with no slide.
 */
using UnityEngine;

namespace GameplayBackgrounds
{
    public class BackgroundSwitchContext
    {
        public Vector2 Direction { get; }
        
        public BackgroundSwitchContext(Vector2 direction)
        {
            Direction = direction;
        }
    }
}
