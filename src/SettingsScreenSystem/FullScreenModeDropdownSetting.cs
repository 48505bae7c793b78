/*
 * Builds dropdown options for FullScreenMode values, with localized labels where available.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace SettingsScreenSystem
{
    public class FullScreenModeDropdownSetting : DropdownSetting<FullScreenMode>
    {
        [SerializeField] private LocalizedString windowedLString;
        [SerializeField] private LocalizedString borderlessLString;
        [SerializeField] private LocalizedString exclusiveLString;

        public Option CreateOption(FullScreenMode mode)
        {
            // The three modes that have serialized LocalizedStrings get those labels. Any other
            // mode, such as MaximizedWindow, gets a plain label made by passing its enum name
            // through StringUtility.SeparatePascalCaseWords, which RefreshOptions then shows as
            // DisplayString.
            return mode switch
            {
                FullScreenMode.Windowed => new Option(FullScreenMode.Windowed, windowedLString),
                FullScreenMode.FullScreenWindow => new Option(FullScreenMode.FullScreenWindow, borderlessLString),
                FullScreenMode.ExclusiveFullScreen => new Option(FullScreenMode.ExclusiveFullScreen, exclusiveLString),
                _ => new Option(mode, StringUtility.SeparatePascalCaseWords(mode.ToString()))
            };
        }
    }
}
