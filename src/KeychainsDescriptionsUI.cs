/// <summary>
/// Wraps keychain description values in white, bold rich-text tags with parentheses. AsChange
/// formats a before-and-after pair, for example (2 -&gt; 3), inside a no-break tag.
/// </summary>
public static class KeychainsDescriptionsUI {
    public static string AsValue(string text) {
        return $"<color=white><b>({text})</b></color>";
    }
    
    public static string AsChange( int from, int to) {
        return AsChange(from.ToString(), to.ToString());
    }
    
    public static string AsChange( string initialValue, string changedValue) {
        return $"<color=white><b><nobr>({initialValue} -> {changedValue})</nobr></b></color>";
    }
}
