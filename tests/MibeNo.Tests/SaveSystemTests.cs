/*
 * Tests that round-trip a player profile and the settings file through disk. Chapters of levels, a
 * config with keychains and a save system are built as scene objects. PlayerProfileManager loads a
 * slot into them and saves them back as JSON under the data path. A restart is simulated by
 * resetting the engine and rebuilding every object, so the file is the only link between the two
 * halves. The loaded profile is static state, so the shared base clears it after each test. The
 * settings tests likewise reset process-wide GlobalSettings, Screen and QualitySettings values on
 * dispose.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MibeNo.Audio;
using Newtonsoft.Json.Linq;
using NewSaveSystem;
using UnityEngine;
using UnityEngine.Audio;
using ValvaZa.CustomSongs;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// What the profile, progress and keychain tests share: chapters of levels as the scene holds
    /// them, the game config with its keychains, and the save system woken as the scene wakes it.
    /// </summary>
    public abstract class ProfileWorldTest : EngineTest
    {
        /// <summary>
        /// Builds one chapter object per argument, each holding that many DefaultLevel children,
        /// and wakes it only after its levels are attached. For example, BuildChapters(2, 2, 2)
        /// yields six levels named 1-1 to 3-2. Chapter indexes are zero-based, while the names are
        /// one-based.
        /// </summary>
        protected static Chapter[] BuildChapters(params int[] levelsPerChapter)
        {
            var chapters = new Chapter[levelsPerChapter.Length];
            for (int i = 0; i < chapters.Length; i++)
            {
                var go = new GameObject($"Chapter {i + 1}");
                go.SetActive(false);
                chapters[i] = go.AddComponent<Chapter>();
                for (int j = 0; j < levelsPerChapter[i]; j++)
                {
                    // Passing false to SetParent keeps the level's local transform and does not
                    // preserve its world position.
                    new GameObject($"Level {i + 1}-{j + 1}").AddComponent<DefaultLevel>().transform.SetParent(go.transform, false);
                }
                // Awake gathers the chapter's levels; GameManager.Start numbers the chapters.
                go.SetActive(true);
                chapters[i].Index = i;
            }
            return chapters;
        }

        /// <summary>
        /// Flattens levels in chapter order, so a test's level index is the level's position across
        /// all chapters: with (2, 2, 2), index 2 is Level 2-1.
        /// </summary>
        protected static Level[] Levels(Chapter[] chapters) => chapters.SelectMany(x => x.GetLevels()).ToArray();

        /// <summary>
        /// Creates one ExtraDashKeychain per id, in argument order, so tests reach them by
        /// position: with ("dash", "stun"), Keychains[0] is "dash".
        /// </summary>
        protected static GameConfig BuildConfig(params string[] keychainIDs)
        {
            var config = ScriptableObject.CreateInstance<GameConfig>();
            return Set(config, "Keychains", keychainIDs.Select(id => (Keychain)Set(ScriptableObject.CreateInstance<ExtraDashKeychain>(), "id", id)).ToArray());
        }

        protected static GameSaveSystem BuildSaveSystem()
        {
            var go = new GameObject("SaveSystems");
            go.SetActive(false);
            var saves = go.AddComponent<GameSaveSystem>();
            go.SetActive(true);
            return saves;
        }

        /// <summary>
        /// As GameManager.LoadProfile, with no custom songs registered and no built-in song listed.
        /// </summary>
        protected static void LoadProfile(int slot, GameSaveSystem saves, Chapter[] chapters, GameConfig config, bool clean = false)
        {
            // An empty CustomSongsManager and an empty song list mean no song data is loaded along
            // with the profile.
            PlayerProfileManager.LoadProfile(slot, saves, chapters, config, new CustomSongsManager(), new List<SegmentedSong>(), clean);
        }

        /// <summary>
        /// Reads the static current profile, so it has a value only after LoadProfile has run in
        /// the test.
        /// </summary>
        protected static PlayerProfile Profile => PlayerProfileManager.CurrentPlayerProfile;

        /// <summary>
        /// Clearing the static profile keeps one test's loaded profile from reaching the next test.
        /// </summary>
        public override void Dispose()
        {
            // The loaded profile is process-wide (GlobalSettings reads its difficulty).
            typeof(PlayerProfileManager).GetProperty(nameof(PlayerProfileManager.CurrentPlayerProfile)).SetValue(null, null);
            base.Dispose();
        }
    }

    /// <summary>
    /// A profile saved to its slot file and loaded back (PlayerProfileManager over GameSaveSystem).
    /// </summary>
    public class SaveSystemTests : ProfileWorldTest
    {
        /// <summary>
        /// Slot numbers are zero-based but file numbers are one-based: slot 1 is stored in
        /// save_slot_2.json.
        /// </summary>
        private string SlotFile(int slot) => Path.Combine(DataPath, "Saves", $"save_slot_{slot + 1}.json");

        private void WriteSlot(int slot, string text)
        {
            // The Saves folder may not exist before the first save, and File.WriteAllText throws
            // when the directory is missing.
            Directory.CreateDirectory(Path.GetDirectoryName(SlotFile(slot)));
            File.WriteAllText(SlotFile(slot), text);
        }

        [Fact]
        public void SavedProfileLoadsBackWithItsProgressAfterARestart()
        {
            var chapters = BuildChapters(2, 2, 2);
            var config = BuildConfig("dash", "stun");
            var saves = BuildSaveSystem();
            LoadProfile(1, saves, chapters, config);
            var levels = Levels(chapters);
            // For i = 0 to 2, levels 0, 1 and 2 are completed and levels 1, 2 and 3 are unlocked.
            // Together with the first level, which starts unlocked, that makes four unlocked and
            // three completed.
            for (int i = 0; i < 3; i++)
            {
                levels[i].SetCompleted(true);
                levels[i + 1].Unlocked = true;
            }
            Profile.PlaythroughData.MarkStarted();
            Profile.PlaythroughData.SetDifficultyLevel(DifficultyLevel.Hardcore);
            Profile.MarkGameBeaten();
            config.Keychains[0].Unlock();
            config.Keychains[0].SetNoticed(true);
            Profile.PlaythroughData.SetSelectedKeychains(new[] { config.Keychains[0] });
            PlayerProfileManager.SaveProfile(saves, chapters, config);
            Assert.True(File.Exists(SlotFile(1)));

            // Restart: new scene objects and assets; only the file is left.
            EngineLoop.Reset();
            // Fresh chapters and a fresh config start with no progress, so every value asserted
            // below must come from the file.
            chapters = BuildChapters(2, 2, 2);
            config = BuildConfig("dash", "stun");
            LoadProfile(1, BuildSaveSystem(), chapters, config);

            Assert.Equal(new[] { true, true, true, true, false, false }, Levels(chapters).Select(x => x.Unlocked));
            Assert.Equal(new[] { true, true, true, false, false, false }, Levels(chapters).Select(x => x.Completed));
            Assert.True(Profile.PlaythroughData.Started);
            Assert.Equal(DifficultyLevel.Hardcore, Profile.PlaythroughData.DifficultyLevel);
            Assert.True(Profile.BeatenGame);
            Assert.True(config.Keychains[0].Unlocked && config.Keychains[0].Noticed);
            // Only the "dash" keychain was unlocked, so "stun" must come back locked.
            Assert.False(config.Keychains[1].Unlocked);
            Assert.Equal(new[] { config.Keychains[0] }, Profile.PlaythroughData.SelectedKeychains);
        }

        /// <summary>
        /// Covers three cases: no file, JSON cut off mid-value, and a well-formed file from an
        /// older version. In each case the slot loads as a fresh profile, with only the first level
        /// unlocked, every keychain locked and Normal difficulty.
        /// </summary>
        [Theory]
        [InlineData(null)] // a slot never played
        [InlineData("{\"metadata\":{\"version\":")] // cut short while written
        [InlineData("{\"metadata\":{\"version\":1},\"content\":{\"started\":true,\"unlocked levels\":4,\"completed levels\":3,\"difficulty\":3,\"beaten game\":true,\"keychains\":{\"dash\":{\"unlocked\":true,\"noticed\":true}}}}")] // older version: not carried over
        public void SlotThatCannotBeCarriedOverLoadsAFreshProfileOverThePreviousOne(string fileText)
        {
            var chapters = BuildChapters(2, 2);
            var config = BuildConfig("dash");
            var saves = BuildSaveSystem();
            // A null case writes no file at all, which is the never-played slot.
            if (fileText != null)
            {
                WriteSlot(2, fileText);
            }
            // What the profile played before left in the world.
            foreach (var level in Levels(chapters))
            {
                level.Unlocked = true;
                level.SetCompleted(true);
            }
            config.Keychains[0].Unlock();

            // The load has to overwrite the fully unlocked and completed world set up above, not
            // merge with it.
            LoadProfile(2, saves, chapters, config);

            Assert.Equal(new[] { true, false, false, false }, Levels(chapters).Select(x => x.Unlocked));
            Assert.DoesNotContain(Levels(chapters), x => x.Completed);
            Assert.False(config.Keychains[0].Unlocked);
            Assert.False(Profile.PlaythroughData.Started);
            Assert.Equal(DifficultyLevel.Normal, Profile.PlaythroughData.DifficultyLevel);
            Assert.False(Profile.BeatenGame);
            // The next save writes the slot at the current version.
            PlayerProfileManager.SaveProfile(saves, chapters, config);
            // Reads metadata.version from save_slot_3.json and expects the current SaveVersion, so
            // an unreadable or outdated slot is rewritten at the current version.
            Assert.Equal(GameSaveSystem.SaveVersion, (int)JObject.Parse(File.ReadAllText(SlotFile(2)))["metadata"]["version"]);
        }

        [Fact]
        public void CurrentVersionSlotKeepsItsFieldsDefaultsMissingOnesAndDropsKeychainsNoLongerInTheGame()
        {
            var chapters = BuildChapters(2, 2);
            var config = BuildConfig("dash");
            // The file carries the current SaveVersion, so it is read rather than discarded. It
            // sets 3 levels unlocked and 2 completed, and omits "difficulty", which then defaults
            // to Normal. It also lists a keychain, "removed", that the config lacks; that keychain
            // is dropped from both the keychains and the selection.
            WriteSlot(0, "{\"metadata\":{\"version\":" + GameSaveSystem.SaveVersion + "},\"content\":{\"unlocked levels\":3,\"completed levels\":2,\"beaten game\":true,"
                         + "\"keychains\":{\"removed\":{\"unlocked\":true,\"noticed\":true},\"dash\":{\"unlocked\":true,\"noticed\":false}},\"selected keychains\":[\"removed\",\"dash\"]}}");

            LoadProfile(0, BuildSaveSystem(), chapters, config);

            Assert.Equal(new[] { true, true, true, false }, Levels(chapters).Select(x => x.Unlocked));
            Assert.Equal(new[] { true, true, false, false }, Levels(chapters).Select(x => x.Completed));
            Assert.True(Profile.BeatenGame);
            Assert.Equal(DifficultyLevel.Normal, Profile.PlaythroughData.DifficultyLevel);
            Assert.True(config.Keychains[0].Unlocked);
            Assert.False(config.Keychains[0].Noticed);
            Assert.Equal(new[] { config.Keychains[0] }, Profile.PlaythroughData.SelectedKeychains);
        }
    }

    /// <summary>
    /// The settings file (SettingsSaveSystem), as GameManager.Start loads it and SaveGameData saves it.
    /// </summary>
    public class SettingsSaveTests : EngineTest
    {
        /// <summary>
        /// These fields are reassigned by each StartSettings call, so after a restart they hold the
        /// instances the new system loaded into.
        /// </summary>
        private VolumeControl master;
        private VolumeControl music;
        private LatencySettings latency;

        /// <summary>
        /// All serialized fields are assigned while the object is inactive, then it is activated.
        /// Init and Load then run in that order. The four volume controls share one mixer group and
        /// differ only by their parameter name.
        /// </summary>
        private SettingsSaveSystem StartSettings()
        {
            var mixer = ScriptableObject.CreateInstance<AudioMixer>();
            VolumeControl Volume(string parameter)
            {
                var volume = ScriptableObject.CreateInstance<VolumeControl>();
                Set(volume, "AudioMixerGroup", mixer.FindMatchingGroups("Master")[0]);
                return Set(volume, "volumeParameter", parameter);
            }

            var go = new GameObject("SaveSystems");
            go.SetActive(false);
            var system = go.AddComponent<SettingsSaveSystem>();
            Set(system, "masterVolumeSetting", master = Volume("MasterVolume"));
            Set(system, "musicVolumeSetting", music = Volume("MusicVolume"));
            Set(system, "soundEffectsVolumeSetting", Volume("SoundEffectsVolume"));
            Set(system, "metronomeVolumeSetting", Volume("MetronomeVolume"));
            Set(system, "userLatencySettings", latency = ScriptableObject.CreateInstance<LatencySettings>());
            go.SetActive(true);
            system.Init();
            system.Load();
            return system;
        }

        /// <summary>
        /// The engine and GlobalSettings values a fresh process starts with.
        /// </summary>
        private static void FreshProcess()
        {
            // These values are process-wide and outlive the test's scene objects. They are reset
            // both before the restart and on dispose, so saved values can only come back through
            // the file.
            GlobalSettings.UIScale = 1f;
            GlobalSettings.LimitFramerate = true;
            GlobalSettings.MaxFramerate = 150;
            GlobalSettings.UseMetronome = false;
            GlobalSettings.PickedMotorIndex = 0;
            Screen.SetResolution(1920, 1080, FullScreenMode.Windowed, new RefreshRate { numerator = 0, denominator = 1 });
            QualitySettings.vSyncCount = 1;
            Application.targetFrameRate = -1;
        }

        public override void Dispose()
        {
            FreshProcess();
            base.Dispose();
        }

        [Fact]
        public void ChangedSettingsSurviveARestart()
        {
            var system = StartSettings();
            Assert.Equal(0.7f, master.GetVolume(), 3); // no file yet: the defaults

            master.SetVolume(0.3f);
            music.SetVolume(1f);
            GlobalSettings.UIScale = 1.25f;
            GlobalSettings.LimitFramerate = false;
            GlobalSettings.MaxFramerate = 60;
            GlobalSettings.UseMetronome = true;
            GlobalSettings.PickedMotorIndex = 2;
            // The refresh rate passed here comes from GlobalSettings.RefreshRate.
            Screen.SetResolution(1280, 720, FullScreenMode.ExclusiveFullScreen, GlobalSettings.RefreshRate);
            QualitySettings.vSyncCount = 2;
            latency.Calibrated = true;
            latency.UpdateData(-0.05f, 0.07f);
            system.Save();
            Assert.True(File.Exists(Path.Combine(DataPath, "settings.json")));

            // Resetting the engine and restoring the fresh values before reloading means each
            // assertion below is satisfied only by the settings file.
            EngineLoop.Reset();
            FreshProcess();
            StartSettings();

            Assert.Equal(0.3f, master.GetVolume(), 3);
            Assert.Equal(1f, music.GetVolume(), 3);
            Assert.Equal(1.25f, GlobalSettings.UIScale);
            // Frame limiting was saved as off, so the saved MaxFramerate of 60 is kept but not
            // applied as the target frame rate.
            Assert.Equal(-1, Application.targetFrameRate); // no limit applied
            Assert.Equal(60, GlobalSettings.MaxFramerate);
            Assert.True(GlobalSettings.UseMetronome);
            Assert.Equal(2, GlobalSettings.PickedMotorIndex);
            Assert.Equal((1280, 720, FullScreenMode.ExclusiveFullScreen), (Screen.width, Screen.height, Screen.fullScreenMode));
            // The expected vSyncCount is 1, the value FreshProcess set, not the 2 set before
            // saving.
            Assert.Equal(1, QualitySettings.vSyncCount);
            Assert.True(latency.Calibrated);
            // The two latency values come back within 4 decimal places of the -0.05 and 0.07
            // passed to UpdateData.
            Assert.Equal(-0.05f, latency.GetInputCorrection(), 4);
            Assert.Equal(0.07f, latency.GetVisualOffsetRelativeToAudio(), 4);
        }

        [Fact]
        public void SettingsFileOfAnyVersionKeepsItsValuesAndDefaultsTheMissingOnes()
        {
            // The file has no metadata block and holds only the music volume. It is loaded anyway,
            // and every missing value, such as the master volume of 0.7, takes its default.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "settings.json"), "{\"content\":{\"audio\":{\"music volume\":0.2}}}");

            StartSettings();

            Assert.Equal(0.2f, music.GetVolume(), 3);
            Assert.Equal(0.7f, master.GetVolume(), 3);
        }
    }
}
