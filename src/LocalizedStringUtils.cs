/*
 * Extension method that adds each name/value pair to a LocalizedString as a string variable and
 * returns the same instance, so calls can chain inside property expressions.
 */
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

public static class LocalizedStringUtils {
    public static LocalizedString AddArguments(
        this LocalizedString localizedString,
        params (string, string)[] arguments) {
        foreach (var (argName, argValue) in arguments) {
            localizedString.Add(argName, new StringVariable { Value = argValue });
        }

        return localizedString;
    }
}
