/*
 * Dropdown setting whose options carry Unity Localization Locale values.
 */
using UnityEngine.Localization;
using UnityEngine;

namespace SettingsScreenSystem
{
    public class LocaleDropdownSetting : DropdownSetting<Locale>
    {
    }
}
