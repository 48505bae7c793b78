/*
 * Asset that pairs a localized string with fixed string arguments and can either resolve the text
 * now or produce a new LocalizedString that carries the arguments as persistent variables.
 */
using System;
using SerializableDictionaryLib;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

[CreateAssetMenu(menuName = "Localization/Localized string with args")]
public class LocalizedStringWithArgs : ScriptableObject
{
    [SerializeField] private LocalizedString localizedString;
    [SerializeField, KeyAndValueLabels("Key", "Arg")] private ArgsDict args;

    public string GetText()
    {
        // The whole dictionary is passed as the single format argument, so placeholders look up
        // its keys.
        return localizedString.GetLocalizedString(new object[] { args });
    }

    public LocalizedString CreateLocalizedString()
    {
        // Because a new instance is built here, the serialized string's own variables are left
        // untouched.
        var result = new LocalizedString(localizedString.TableReference, localizedString.TableEntryReference);

        foreach (var pair in args)
        {
            result.Add(pair.Key, new StringVariable { Value = pair.Value });
        }

        return result;
    }

    [Serializable]
    private class ArgsDict : SerializableDictionary<string, string>
    {
    }
}
