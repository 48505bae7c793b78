/*
 * Forwards each beat from the referenced BeatSystem's OnBeat callback to an inspector-configured
 * UnityEvent, and unsubscribes when destroyed.
 */
using UnityEngine;
using UnityEngine.Events;

public class BeatSystemEvent : MonoBehaviour
{
    [SerializeField]
    private BeatSystem beatSystem;
    [SerializeField]
    private UnityEvent onBeat;

    void Start()
    {
        beatSystem.OnBeat += OnBeat;
    }

    private void OnDestroy()
    {
        // The null check covers the case where the BeatSystem is destroyed first.
        if (beatSystem != null)
            beatSystem.OnBeat -= OnBeat;
    }

    private void OnBeat()
    {
        onBeat?.Invoke();
    }

}
