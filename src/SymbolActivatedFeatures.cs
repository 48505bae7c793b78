using UnityEngine;

/// <summary>
/// Features switched on or off by how the game was built: one switch for the editor and one for
/// a built player.
/// </summary>
public static class SymbolActivatedFeatures
{
    public static bool ShouldBeActive(bool activeInEditor, bool activeInBuild)
    {
        return Application.isEditor ? activeInEditor : activeInBuild;
    }
}
