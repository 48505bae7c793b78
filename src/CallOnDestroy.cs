/*
 * Runs inspector-configured and code-added callbacks once when the object is destroyed, then drops
 * the runtime listeners.
 */
using UnityEngine;
using UnityEngine.Events;

public class CallOnDestroy : MonoBehaviour
{
    [SerializeField] private UnityEvent onDestroyEvent = new UnityEvent();
    private void OnDestroy()
    {
        onDestroyEvent.Invoke();
        onDestroyEvent.RemoveAllListeners();
    }

    public void AddCallback(System.Action callback)
    {
        onDestroyEvent.AddListener(() => callback());
    }
}
