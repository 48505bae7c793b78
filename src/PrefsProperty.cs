/*
 * Binds one PlayerPrefs key to typed get and set calls, with subclasses supplying the storage
 * calls for each type.
 */
using UnityEngine;

public abstract class PrefsProperty<T>
{
    private string key;

    protected abstract T PrefsGetMethod(string key);
    protected abstract void PrefsSetMethod(string key, T value);

    public PrefsProperty(string key)
    {
        this.key = key;
    }

    public T Get()
    {
        // Every read goes to PlayerPrefs, and an unset key yields the getter's default, such as 0.
        return PrefsGetMethod(key);
    }

    public void Set(T value)
    {
        PrefsSetMethod(key, value);
    }

    public override string ToString()
    {
        return Get().ToString();
    }
}
