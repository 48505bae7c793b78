using UnityEngine;

/// <summary>
/// A component of which one instance lives at a time. GetInstance returns it: the one that woke
/// last, or, when that one is gone or never woke through this class (a subclass with its own
/// Awake), the one found in the loaded objects. Returns null when none exists.
/// </summary>
public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance => GetInstance();

    public static T GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<T>();
        }

        return instance;
    }

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Debug.LogError($"Another {typeof(T).Name} already exists; the newest one replaces it", this);
        }

        instance = this as T;
        OnAwake();
    }

    /// <summary>
    /// Runs from Awake once this object is the instance.
    /// </summary>
    protected virtual void OnAwake()
    {
    }
}
