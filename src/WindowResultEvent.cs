using UnityEngine;
using Utility.Events;

/// <summary>
/// Asset event that broadcasts the result of each closed time window to its subscribers.
/// </summary>
[CreateAssetMenu(menuName = "SO/Events/WindowResult")]
public class WindowResultEvent : BaseEvent<TimeWindowManager.WindowResult>
{
}
