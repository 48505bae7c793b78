/*
 * Whenever the time window manager reports a window closed, raises the level transition event and
 * then the arena spawn event.
 */
using UnityEngine;
using UnityEngine.Events;
using Utility.Events;

/// <summary>
/// Handles ordered activation of pregame events to ensure proper sequencing.
/// </summary>
public class OrderedBeatEvents : MonoBehaviour
{
    [SerializeField]
    private TimeWindowManager timeWindowManager;

    [Header("Events")]
    [SerializeField]
    private VoidEvent levelTransitionEvent;
    [SerializeField]
    private VoidEvent arenaSpawnEvent;

    void Start()
    {
        timeWindowManager.OnWindowClosedEnd += OnWindowClosed;
    }

    void OnWindowClosed(TimeWindowManager.WindowResult windowResult)
    {
        // The raise order is fixed: level transition first, then arena spawn. The window result is
        // not used.
        levelTransitionEvent.RaiseEvent();
        arenaSpawnEvent.RaiseEvent();
    }
}
