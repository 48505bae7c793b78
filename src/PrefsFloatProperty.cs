/*
 * Float property that reads and writes its PlayerPrefs key through GetFloat and SetFloat.
 */
using UnityEngine;

public class PrefsFloatProperty : PrefsProperty<float>
{
    public PrefsFloatProperty(string key) : base(key)
    {
    }

    protected override float PrefsGetMethod(string key)
    {
        return PlayerPrefs.GetFloat(key);
    }

    protected override void PrefsSetMethod(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }
}
