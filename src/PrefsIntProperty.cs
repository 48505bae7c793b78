/*
 * Int property that stores under its PlayerPrefs key through GetInt and SetInt.
 */
using UnityEngine;

public class PrefsIntProperty : PrefsProperty<int>
{
    public PrefsIntProperty(string key) : base(key)
    {
    }

    protected override int PrefsGetMethod(string key)
    {
        return PlayerPrefs.GetInt(key);
    }

    protected override void PrefsSetMethod(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }
}
