using System.Text.RegularExpressions;

public static class StringUtility
{
    /// <summary>
    /// Puts a space between the words of a PascalCase name: "ExclusiveFullScreen" gives
    /// "Exclusive Full Screen", and an acronym stays whole: "HDRDisplay" gives "HDR Display".
    /// </summary>
    public static string SeparatePascalCaseWords(string text)
    {
        return Regex.Replace(text, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
    }
}
