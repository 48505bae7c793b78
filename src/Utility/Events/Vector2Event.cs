using UnityEngine;

namespace Utility.Events
{
    /// <summary>
    /// An asset event carrying a 2D vector, e.g. the direction and strength of a camera shake.
    /// </summary>
    [CreateAssetMenu(menuName = "SO/Events/Vector2")]
    public class Vector2Event : BaseEvent<Vector2>
    {
    }
}
