/*
 * Declares each saved setting as a typed JSON property with a slash-separated key and a default
 * value, and gathers them into AllSettings for bulk handling such as content conversion. Some
 * defaults come from the running system when the set is constructed: the current screen resolution
 * and fullscreen mode, a UI scale of 1.25 on Switch or SteamOS, and a language taken from Steam
 * when it is running. The static GetLocaleFromLanguageCode turns a stored code back into a Locale
 * and falls back to English.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace NewSaveSystem
{
    public class SettingsSet
    {
        public JsonProperty<float> Audio_MasterVolume { get; }
        public JsonProperty<float> Audio_MusicVolume { get; }
        public JsonProperty<float> Audio_SoundEffectsVolume { get; }
        public JsonProperty<float> Audio_MetronomeVolume { get; }

        public JsonProperty<string> Display_Language { get; }
        public JsonProperty<int> Display_ResolutionWidth { get; }
        public JsonProperty<int> Display_ResolutionHeight { get; }
        public JsonProperty<FullScreenMode> Display_FullScreenMode { get; }
        public JsonProperty<uint> Display_RefreshRateNumerator { get; }
        public JsonProperty<uint> Display_RefreshRateDenominator { get; }
        public JsonProperty<bool> Display_VSync { get; }
        public JsonProperty<bool> Display_LimitFramerate { get; }
        public JsonProperty<int> Display_MaxFramerate { get; }
        public JsonProperty<float> Display_UIScale { get; }
        public JsonProperty<float> Display_ScreenshakeIntensity { get; }

        public JsonProperty<bool> Accessibility_ForgivingTimeWindow { get; }
        public JsonProperty<bool> Accessibility_UseMetronome { get; }
        public JsonProperty<float> Accessibility_FlashingIntensity { get; }
        public JsonProperty<bool> Accessibility_EnablePlayerFlashing { get; }

        public JsonProperty<bool> Controls_AlternativeGamepadLayout { get; }

        public JsonProperty<bool> Calibration_Calibrated { get; }
        public JsonProperty<float> Calibration_InputCorrection { get; }
        public JsonProperty<float> Calibration_AudioVideoOffset { get; }

        /// <summary>
        /// Lets callers iterate every setting without naming each one; it holds what the reflection
        /// helper returns for this instance.
        /// </summary>
        public IReadOnlyList<IJsonProperty> AllSettings { get; }

        public SettingsSet()
        {
            Audio_MasterVolume = new JsonProperty<float>("audio/master volume", 0.7f);
            Audio_MusicVolume = new JsonProperty<float>("audio/music volume", 0.7f);
            Audio_SoundEffectsVolume = new JsonProperty<float>("audio/sound volume", 0.7f);
            Audio_MetronomeVolume = new JsonProperty<float>("audio/metronome volume", 1.0f);

            // Evaluated when the set is constructed, so Steam must already be initialized by then
            // for its language to be used.
            Display_Language = new JsonProperty<string>("display/language", GetDefaultLanguage());
            // Read once at construction, so the default is the display's resolution at that
            // moment.
            Display_ResolutionHeight = new JsonProperty<int>("display/resolution height", Screen.currentResolution.height);
            Display_ResolutionWidth = new JsonProperty<int>("display/resolution width", Screen.currentResolution.width);
            Display_FullScreenMode = new JsonProperty<FullScreenMode>("display/fullscreen mode", Screen.fullScreenMode);
            // The default refresh rate is the ratio 0/1.
            Display_RefreshRateNumerator = new JsonProperty<uint>("display/refresh rate numerator", 0);
            Display_RefreshRateDenominator = new JsonProperty<uint>("display/refresh rate denominator", 1);
            Display_VSync = new JsonProperty<bool>("display/vSync", false);
            Display_LimitFramerate = new JsonProperty<bool>("display/limit framerate", true);
            Display_MaxFramerate = new JsonProperty<int>("display/max framerate", 150);
            Display_UIScale = new JsonProperty<float>("display/ui scale", GetDefaultUIScale());
            Display_ScreenshakeIntensity = new JsonProperty<float>("display/screenshake intensity", 1.0f);

            Accessibility_ForgivingTimeWindow = new JsonProperty<bool>("accessibility/forgiving time window", false);
            Accessibility_UseMetronome = new JsonProperty<bool>("accessibility/use metronome", false);
            Accessibility_FlashingIntensity = new JsonProperty<float>("accessibility/flashing intensity", 1.0f);
            Accessibility_EnablePlayerFlashing = new JsonProperty<bool>("accessibility/enable player flashing", false);

            Controls_AlternativeGamepadLayout = new JsonProperty<bool>("controls/alternative gamepad layout", true);

            Calibration_Calibrated = new JsonProperty<bool>("calibration/calibrated", false);
            Calibration_InputCorrection = new JsonProperty<float>("calibration/input correction", 0);
            Calibration_AudioVideoOffset = new JsonProperty<float>("calibration/audio-video offset", 0);
            // Assigned last so that every property above is already set when AllSettings is
            // collected.
            AllSettings = Utility.ReflectionUtility.GetPropertiesImplementingInterface<IJsonProperty>(this);
        }

        /// <summary>
        /// Matches on Identifier.Code. If neither the given code nor English is among the available
        /// locales, Find yields null and null is returned.
        /// </summary>
        public static Locale GetLocaleFromLanguageCode(string languageCode)
        {
            Locale language = LocalizationSettings.AvailableLocales.Locales.Find(x => x.Identifier.Code == languageCode);
            if (language is null)
            {
                language = LocalizationSettings.AvailableLocales.Locales.Find(x => x.Identifier.Code == "en");
            }

            return language;
        }

        /// <summary>
        /// Compares Steam's current game language case-insensitively with each locale's English
        /// culture name, so a Steam value of "german" matches a locale named "German". Without
        /// Steam or a match, the code is "en".
        /// </summary>
        private string GetDefaultLanguage()
        {
            if (SteamManager.Initialized)
            {
                string steamLang = Steamworks.SteamApps.GetCurrentGameLanguage();
                Locale locale = LocalizationSettings.AvailableLocales.Locales.Find(x => string.Equals(x.Identifier.CultureInfo.EnglishName, steamLang, StringComparison.OrdinalIgnoreCase));
                if (locale != null)
                {
                    return locale.Identifier.Code;
                }
            }
            return "en";
        }
        /// <summary>
        /// The check is a substring match, so any operating system string that contains SteamOS
        /// counts.
        /// </summary>
        private float GetDefaultUIScale()
        {
            //If using SteamOS, use 1.25f
            bool isSteamOS = SystemInfo.operatingSystem.Contains("SteamOS");
            if (Application.platform == RuntimePlatform.Switch || isSteamOS)
            {
                return 1.25f;
            }
            //If something else, default to 1f
            else
            {
                return 1.0f;
            }
        }
    }
}
