/*
 * Moves settings between a versioned JSON file under the persistent data path and the live game
 * systems: audio volumes, locale, screen mode, frame pacing, accessibility flags and latency
 * calibration. Awake wires a JsonSaveFileSystem with this class's serialize, deserialize and
 * convert callbacks. Init must create the SettingsSet before Save, Load or any of those callbacks
 * run, because each of them reads its property paths from it. Serializing copies live values into
 * a JObject, and deserializing writes them back and applies them. The picked motor index is kept
 * in PlayerPrefs rather than in the JSON content.
 */
using NaughtyAttributes;
using Newtonsoft.Json.Linq;
using MibeNo.Audio;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace NewSaveSystem
{
    /// <summary>
    /// Saves and loads all data connected to settings: volumes, screen resolution etc.
    /// </summary>
    public class SettingsSaveSystem : MonoBehaviour
    {
        public SettingsSet SettingsSet => settingsSet;
        private JsonSaveFileSystem jsonSaveFileSystem;
        private SettingsSet settingsSet;

        [SerializeField] private VolumeControl masterVolumeSetting;
        [SerializeField] private VolumeControl musicVolumeSetting;
        [SerializeField] private VolumeControl soundEffectsVolumeSetting;
        [SerializeField] private VolumeControl metronomeVolumeSetting;
        [SerializeField] private LatencySettings userLatencySettings;

        private int SaveVersion => 1;
        private string SaveDirectory => Application.persistentDataPath;
        private string SaveFileName => "settings";

        private void Awake()
        {
            // Created in Awake so that Print, Save and Load have a file system as soon as the
            // object is live; the settings set itself comes later, from Init.
            jsonSaveFileSystem = new JsonSaveFileSystem(SaveDirectory, SaveFileName, SerializeSettings, DeserializeSettings, new JsonSaveFileConverter(SaveVersion, ConvertContent));
        }

        public void Init()
        {
            settingsSet = new SettingsSet();
        }

        /// <summary>
        /// This is a static call on the directory and file name, so it needs neither Awake nor Init
        /// and can run from the editor button.
        /// </summary>
        [Button(enabledMode: EButtonEnableMode.Editor)]
        public void Clear()
        {
            JsonSaveFileSystem.Clear(SaveDirectory, SaveFileName);
        }

        /// <summary>
        /// Available in play mode only, since jsonSaveFileSystem exists only after Awake.
        /// </summary>
        [Button(enabledMode: EButtonEnableMode.Playmode)]
        public void Print()
        {
            Debug.Log(jsonSaveFileSystem.GetSaveAsString());
        }

        public void Save()
        {
            jsonSaveFileSystem.Save();
        }

        public void Load()
        {
            jsonSaveFileSystem.Load();
        }

        /// <summary>
        /// Reads each value from settingsContent through the matching SettingsSet property and
        /// pushes it into the live systems, which change as soon as this runs.
        /// </summary>
        private void DeserializeSettings(JObject settingsContent)
        {
            masterVolumeSetting.SetVolume(settingsSet.Audio_MasterVolume.GetValue(settingsContent));
            musicVolumeSetting.SetVolume(settingsSet.Audio_MusicVolume.GetValue(settingsContent));
            soundEffectsVolumeSetting.SetVolume(settingsSet.Audio_SoundEffectsVolume.GetValue(settingsContent));
            metronomeVolumeSetting.SetVolume(settingsSet.Audio_MetronomeVolume.GetValue(settingsContent));

            // An unknown language code falls back to English through GetLocaleFromLanguageCode.
            LocalizationSettings.SelectedLocale = NewSaveSystem.SettingsSet.GetLocaleFromLanguageCode(settingsSet.Display_Language.GetValue(settingsContent));

            // The refresh rate is stored first because Screen.SetResolution on the next line takes
            // it from GlobalSettings.
            GlobalSettings.RefreshRate = new RefreshRate { numerator = settingsSet.Display_RefreshRateNumerator.GetValue(settingsContent), denominator = settingsSet.Display_RefreshRateDenominator.GetValue(settingsContent) };
            Screen.SetResolution(settingsSet.Display_ResolutionWidth.GetValue(settingsContent), settingsSet.Display_ResolutionHeight.GetValue(settingsContent), settingsSet.Display_FullScreenMode.GetValue(settingsContent), GlobalSettings.RefreshRate);

            // A saved true maps to a vSyncCount of 1 and false maps to 0.
            QualitySettings.vSyncCount = settingsSet.Display_VSync.GetValue(settingsContent) ? 1 : 0;

            // Both values are assigned before ApplyFramerateSettings runs, so it applies the
            // loaded pair.
            GlobalSettings.LimitFramerate = settingsSet.Display_LimitFramerate.GetValue(settingsContent);
            GlobalSettings.MaxFramerate = settingsSet.Display_MaxFramerate.GetValue(settingsContent);
            GlobalSettings.ApplyFramerateSettings();

            GlobalSettings.UIScale = settingsSet.Display_UIScale.GetValue(settingsContent);

            GlobalSettings.ScreenshakeIntensity = settingsSet.Display_ScreenshakeIntensity.GetValue(settingsContent);

            bool forgiving = settingsSet.Accessibility_ForgivingTimeWindow.GetValue(settingsContent);
            GlobalSettings.ApplyTimeWindowSettings();
            GlobalSettings.UseMetronome = settingsSet.Accessibility_UseMetronome.GetValue(settingsContent);
            GlobalSettings.FlashingIntensity = settingsSet.Accessibility_FlashingIntensity.GetValue(settingsContent);
            GlobalSettings.EnablePlayerFlashing = settingsSet.Accessibility_EnablePlayerFlashing.GetValue(settingsContent);

            userLatencySettings.Calibrated = settingsSet.Calibration_Calibrated.GetValue(settingsContent);
            LatencySettingsUtils.UpdateData(userLatencySettings, settingsSet.Calibration_InputCorrection.GetValue(settingsContent), settingsSet.Calibration_AudioVideoOffset.GetValue(settingsContent));

            // Comes from PlayerPrefs, not from settingsContent, and defaults to 0 when the key has
            // never been written.
            GlobalSettings.PickedMotorIndex = PlayerPrefs.GetInt("player_picked_motor", 0);
        }

        /// <summary>
        /// Mirrors DeserializeSettings: it reads the live state and writes it into settingsContent
        /// under the same SettingsSet paths.
        /// </summary>
        private void SerializeSettings(JObject settingsContent)
        {
            settingsSet.Audio_MasterVolume.SetValue(settingsContent, masterVolumeSetting.GetVolume());
            settingsSet.Audio_MusicVolume.SetValue(settingsContent, musicVolumeSetting.GetVolume());
            settingsSet.Audio_SoundEffectsVolume.SetValue(settingsContent, soundEffectsVolumeSetting.GetVolume());
            settingsSet.Audio_MetronomeVolume.SetValue(settingsContent, metronomeVolumeSetting.GetVolume());

            settingsSet.Display_Language.SetValue(settingsContent, LocalizationSettings.SelectedLocale.Identifier.Code);
            // Saves the current window size from Screen.width and Screen.height, which the next
            // load passes to Screen.SetResolution.
            settingsSet.Display_ResolutionWidth.SetValue(settingsContent, Screen.width);
            settingsSet.Display_ResolutionHeight.SetValue(settingsContent, Screen.height);
            settingsSet.Display_FullScreenMode.SetValue(settingsContent, Screen.fullScreenMode);
            settingsSet.Display_RefreshRateNumerator.SetValue(settingsContent, GlobalSettings.RefreshRate.numerator);
            settingsSet.Display_RefreshRateDenominator.SetValue(settingsContent, GlobalSettings.RefreshRate.denominator);
            // Any vSyncCount above zero is saved as true, so a count of 2 reloads as 1.
            settingsSet.Display_VSync.SetValue(settingsContent, QualitySettings.vSyncCount > 0 ? true : false);
            settingsSet.Display_LimitFramerate.SetValue(settingsContent, GlobalSettings.LimitFramerate);
            settingsSet.Display_MaxFramerate.SetValue(settingsContent, GlobalSettings.MaxFramerate);
            settingsSet.Display_UIScale.SetValue(settingsContent, GlobalSettings.UIScale);
            settingsSet.Display_ScreenshakeIntensity.SetValue(settingsContent, GlobalSettings.ScreenshakeIntensity);

            settingsSet.Accessibility_UseMetronome.SetValue(settingsContent, GlobalSettings.UseMetronome);
            settingsSet.Accessibility_FlashingIntensity.SetValue(settingsContent, GlobalSettings.FlashingIntensity);
            settingsSet.Accessibility_EnablePlayerFlashing.SetValue(settingsContent, GlobalSettings.EnablePlayerFlashing);

            settingsSet.Calibration_Calibrated.SetValue(settingsContent, userLatencySettings.Calibrated);
            settingsSet.Calibration_InputCorrection.SetValue(settingsContent, LatencySettingsUtils.GetInputCorrection(userLatencySettings));
            settingsSet.Calibration_AudioVideoOffset.SetValue(settingsContent, LatencySettingsUtils.GetVisualOffsetRelativeToAudio(userLatencySettings));
            // PlayerPrefs.Save writes the motor index to disk here, separately from the JSON file.
            PlayerPrefs.SetInt("player_picked_motor", GlobalSettings.PickedMotorIndex);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Builds a fresh object that holds only what the properties in AllSettings put into it, so
        /// keys in sourceContent that no property covers are dropped.
        /// </summary>
        private JObject ConvertContent(JObject sourceContent, int sourceVersion, int targetVersion)
        {
            JObject targetContent = new JObject();

            foreach (IJsonProperty jsonProperty in settingsSet.AllSettings)
            {
                jsonProperty.CopyOrSetDefault(sourceContent, targetContent);
            }

            return targetContent;
        }
    }
}
