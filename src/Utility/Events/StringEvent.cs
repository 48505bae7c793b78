using UnityEngine;

namespace Utility.Events
{
    /// <summary>
    /// An asset event carrying a text, e.g. the new objective to show.
    /// </summary>
    [CreateAssetMenu(menuName = "SO/Events/String")]
    public class StringEvent : BaseEvent<string>
    {
    }
}
