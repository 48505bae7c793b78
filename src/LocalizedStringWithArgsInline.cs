/*
 * Works like the LocalizedStringWithArgs asset, but as a serializable class embedded directly in
 * another object's fields rather than as a separate asset.
 */
using System;
using SerializableDictionaryLib;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

[Serializable]
public class LocalizedStringWithArgsInline
{
    [SerializeField] private LocalizedString localizedString;
    [SerializeField, KeyAndValueLabels("Key", "Arg")] private ArgsDict args;

    public string GetText()
    {
        return localizedString.GetLocalizedString(new object[] { args });
    }

    public LocalizedString CreateLocalizedString()
    {
        var result = new LocalizedString(localizedString.TableReference, localizedString.TableEntryReference);

        foreach (var pair in args)
        {
            // Each argument is added under its key as a StringVariable, and only on the new
            // string.
            result.Add(pair.Key, new StringVariable { Value = pair.Value });
        }

        return result;
    }

    [Serializable]
    private class ArgsDict : SerializableDictionary<string, string>
    {
    }
}
