/*
 * Stores a string array in PlayerPrefs as one joined string and splits it back on read.
 */
using System;
using System.Linq;
using UnityEngine;

public static class PlayerPrefsUtils {

    public static void SetStringArray(string key, string[] strings, string separator = ",") {
        string mergedStrings = String.Join(separator, strings);
        PlayerPrefs.SetString(key, mergedStrings);
    }

    public static string[] GetStringArray(string key, string separator = ",") {
        string mergedStrings = PlayerPrefs.GetString(key, "");
        // A round trip keeps elements intact only when none contains the separator. An unset key
        // reads back as an array holding one empty string.
        return mergedStrings.Split(separator, StringSplitOptions.None);
    }
}
