/*
 * Unity component that owns four JSON save slots and maps GameSaveData to and from each slot's
 * content object. Awake builds one JsonSaveFileSystem per slot and gives it this class's serialize
 * and deserialize methods plus a version converter, so Save and Load only pick a slot and
 * delegate. JSON keys and defaults live in PropertiesSet, which both the serializers and the
 * converter read. Loading runs the converter before deserializing, so DeserializeContent sees a
 * content object in which every property has been either copied or defaulted.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace NewSaveSystem
{
    public class GameSaveSystem : MonoBehaviour
    {
        // Data
        private JsonSaveFileSystem<GameSaveData>[] availableSaveFileSystems;
        /// <summary>
        /// Shared by SerializeContent and DeserializeContent; it stays null until Awake runs.
        /// </summary>
        private PropertiesSet propertiesSet;

        //
        // Json paths
        //

        public class PropertiesSet
        {
            /// <summary>
            /// Each property pairs a key inside the content object with the default used when a
            /// save lacks that key or is discarded during conversion.
            /// </summary>
            public JsonProperty<bool> Started { get; }
            public JsonProperty<int> UnlockedLevels { get; }
            public JsonProperty<int> CompletedLevels { get; }
            /// <summary>
            /// Difficulty is stored as its int value and cast to and from DifficultyLevel by the
            /// serializers.
            /// </summary>
            public JsonProperty<int> DifficultyLevel { get; }
            public JsonProperty<bool> BeatenGame { get; }

            public JsonProperty<Dictionary<string, GameSaveSystem.KeychainData>> Keychains { get; }
            public JsonProperty<string[]> SelectedKeychains { get; }
            
            public JsonProperty<string> SelectedCustomSongPath { get; }
            public JsonProperty<string> SelectedBuiltInSongName { get; }

            public IReadOnlyList<IJsonProperty> AllProperties { get; }

            public PropertiesSet()
            {
                Started = new JsonProperty<bool>("started", false);
                UnlockedLevels = new JsonProperty<int>("unlocked levels", 1);
                CompletedLevels = new JsonProperty<int>("completed levels", 0);
                DifficultyLevel = new JsonProperty<int>("difficulty", 1);
                BeatenGame = new JsonProperty<bool>("beaten game", false);
                Keychains = new JsonProperty<Dictionary<string, GameSaveSystem.KeychainData>>("keychains", 
                                                                                              new Dictionary<string, GameSaveSystem.KeychainData>());
                SelectedKeychains = new JsonProperty<string[]>("selected keychains", new string[] { });
                SelectedCustomSongPath = new JsonProperty<string>("selected custom song path", "");
                SelectedBuiltInSongName = new JsonProperty<string>("selected built in song name", "");

                // Must come after all assignments, since it is built from this instance's
                // already-set IJsonProperty values; ConvertContent iterates this list, so a
                // property added above is converted without further changes.
                AllProperties = Utility.ReflectionUtility.GetPropertiesImplementingInterface<IJsonProperty>(this);
            }
        }

        //
        // Constants
        //

        public static int SaveVersion => FullGameSaveVersion;
        /// <summary>
        /// Written into metadata on load; raising it makes every older save reset to defaults,
        /// because ConvertContent discards content whose version is lower.
        /// </summary>
        private static int FullGameSaveVersion => 2;
        private static int DemoSaveVersion => 2;

        //
        // Settings
        //

        private string SaveDirectory => Application.persistentDataPath + "/Saves";
        private string SaveFileNameBase => "save_slot";
        /// <summary>
        /// Slot indexes passed to Save and Load must therefore be in the range 0 to 3.
        /// </summary>
        private int SaveSlots => 4;

        //
        // Data
        //
        
        [SerializeField] private global::GameSaveData gameSaveData;
        
        private   Chapter[]         mainChapters;

        private void Awake()
        {
            propertiesSet = new PropertiesSet();
            
            availableSaveFileSystems = new JsonSaveFileSystem<GameSaveData>[SaveSlots];
            
            for (int i = 0; i < availableSaveFileSystems.Length; i++)
            {
                // Each slot gets its own converter and PropertiesSet targeting SaveVersion; the
                // file for slot 0 is save_slot_1.json under SaveDirectory.
                availableSaveFileSystems[i] = new JsonSaveFileSystem<GameSaveData>(
                                                                                   SaveDirectory,
                                                                                   GetSaveFileName(i),
                                                                                   SerializeContent,
                                                                                   DeserializeContent,
                                                                                   CreateFileConverter(new PropertiesSet(), SaveVersion)
                );
            }
        }

        //
        // Debug
        //

        [NaughtyAttributes.Button(mode: EButtonEnableMode.Editor)]
        public void Clear()
        {
            // Uses the static clear by directory and file name, so this works in the editor
            // without Awake having built the slot array.
            for (int i = 0; i < SaveSlots; i++)
            {
                JsonSaveFileSystem.Clear(SaveDirectory, GetSaveFileName(i));
            }
        }

        [NaughtyAttributes.Button(mode: EButtonEnableMode.Playmode)]
        public void Print()
        {
            for (int i = 0; i < SaveSlots; i++)
            {
                // Needs Awake to have run; a slot that has not been loaded yet prints null.
                Debug.Log(availableSaveFileSystems[i].GetSaveAsString());
            }
        }

        //
        // Data
        //

        public void Save(int slot, GameSaveData gameSaveData)
        {
            // The slot must have been loaded first, since its file system writes into the content
            // object it kept from Load.
            availableSaveFileSystems[slot].Save(gameSaveData);
        }

        public GameSaveData Load(int slot, bool clean = false)
        {
            // With clean set, the file's contents are ignored, and a default save is produced and
            // kept as the slot's current data.
            return availableSaveFileSystems[slot].Load(clean);
        }

        //
        // Common
        // 

        private string GetSaveFileName(int saveIndex) => $"{SaveFileNameBase}_{saveIndex + 1}";

        //
        // Serialization
        //

        private GameSaveData DeserializeContent(JObject content)
        {
            // Reads each property from the converted content, where conversion has already copied
            // or defaulted every key.
            return new GameSaveData(
                                    propertiesSet.Started.GetValue(content),
                                    propertiesSet.UnlockedLevels.GetValue(content),
                                    propertiesSet.CompletedLevels.GetValue(content),
                                    (DifficultyLevel)propertiesSet.DifficultyLevel.GetValue(content),
                                    propertiesSet.BeatenGame.GetValue(content),
                                    propertiesSet.Keychains.GetValue(content),
                                    propertiesSet.SelectedKeychains.GetValue(content),
                                    propertiesSet.SelectedCustomSongPath.GetValue(content),
                                    propertiesSet.SelectedBuiltInSongName.GetValue(content)
            );
        }

        private void SerializeContent(JObject content, GameSaveData gameSaveData)
        {
            propertiesSet.Started.SetValue(content, gameSaveData.Started);
            propertiesSet.UnlockedLevels.SetValue(content, gameSaveData.UnlockedLevels);
            propertiesSet.CompletedLevels.SetValue(content, gameSaveData.CompletedLevels);
            propertiesSet.DifficultyLevel.SetValue(content, (int)gameSaveData.DifficultyLevel);
            propertiesSet.BeatenGame.SetValue(content, gameSaveData.BeatenGame);
            propertiesSet.Keychains.SetValue(content, gameSaveData.Keychains);
            propertiesSet.SelectedKeychains.SetValue(content, gameSaveData.SelectedKeychainsIDs);
            // Null song fields are written as empty strings, so the stored value is never null.
            propertiesSet.SelectedCustomSongPath.SetValue(content, gameSaveData.SelectedCustomSongPath ?? "");
            propertiesSet.SelectedBuiltInSongName.SetValue(content, gameSaveData.SelectedBuiltInSongName ?? "");
        }

        //
        // Save file conversion
        //

        public static JsonSaveFileConverter CreateFileConverter(PropertiesSet propertiesSet, int targetVersion)
        {
            // The converter passes its own target version as the third argument, which is
            // forwarded here as _.
            return new JsonSaveFileConverter(targetVersion,
                                             (content, sourceVersion, _) =>
                                                 ConvertContent(content, sourceVersion, _, propertiesSet)
            );
        }

        private static JObject ConvertContent(JObject sourceContent, int sourceVersion, int targetVersion, PropertiesSet propertiesSet)
        {
            JObject targetContent = new JObject();

            // Any save older than the target is replaced wholesale by defaults, and nothing from
            // it is migrated. This includes a save with no version (-1) or an unparsable file.
            if (targetVersion > sourceVersion)
            {
                foreach (var property in propertiesSet.AllProperties)
                {
                    property.ApplyDefaultValue(targetContent);
                }

                return targetContent;
            }
            
            // Saves at the same or a newer version keep each known property that is present and
            // default the rest; keys not in the set are dropped.
            foreach (var property in propertiesSet.AllProperties)
            {
                property.CopyOrSetDefault(sourceContent, targetContent);
            }
            
            return targetContent;
        }

        // Child classes

        [System.Serializable]
        public class KeychainData
        {
            /// <summary>
            /// Per-keychain flags as stored in the save's keychains map, keyed by keychain ID.
            /// </summary>
            public bool unlocked;
            public bool noticed;

            public KeychainData(bool unlocked, bool noticed)
            {
                this.unlocked = unlocked;
                this.noticed = noticed;
            }
        }
    }
}
