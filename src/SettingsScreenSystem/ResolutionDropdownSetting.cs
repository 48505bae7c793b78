/*
 * Dropdown setting whose options carry UnityEngine.Resolution screen resolution values.
 */
namespace SettingsScreenSystem
{
    public class ResolutionDropdownSetting : DropdownSetting<UnityEngine.Resolution>
    {
    }
}
