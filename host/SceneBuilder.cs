// Stand-in for the game's main scene. The engine loads the scene file and sets every serialized
// field before any Awake; the scene files are not part of this repository, so this builds the root
// objects in code, fills their private [SerializeField] fields by reflection (as the engine's scene
// loading does), and only then activates them. Art is left blank (null or a 1x1 sprite), music is
// silent clips, and assets are ScriptableObject instances made here.
using System;
using System.Collections.Generic;
using System.Reflection;
using GameplayBackgrounds;
using MibeNo;
using MibeNo.Audio;
using MibeNo.MovementSystems;
using MibeNo.UI.Animations;
using MibeNo.Utility;
using NewSaveSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using ValvaZa.CustomSongs;
using ValvaZa.Tips;

namespace MibeNo.Host
{
    internal sealed class SceneBuilder
    {
        private readonly List<GameObject> roots = new List<GameObject>();
        private Transform prefabs;
        private SoundEffect silence;
        private AudioMixer mixer;
        private MainMenu mainMenu;

        public bool MainMenuShown => mainMenu != null && mainMenu.gameObject.activeInHierarchy && (bool)Get(mainMenu, "shown");

        /// <summary>
        /// Builds the scene inactive, then wakes the roots in order, as the engine does once the
        /// scene is loaded.
        /// </summary>
        public GameManager Build()
        {
            // Prefabs live under an inactive holder, so they never wake; Instantiate copies them.
            prefabs = Root("[Prefabs]").transform;
            silence = Asset<SoundEffect>("Silence");
            mixer = Asset<AudioMixer>("Mixer");

            SmoothDSP smoothDsp = Root("SmoothDSP").AddComponent<SmoothDSP>();
            RythmContext rhythmContext = BuildRhythmContext("RythmContext");
            InputManager inputManager = BuildInputManager();
            var latencySettings = Asset<LatencySettings>("User latency settings");
            Set(rhythmContext, "LatencySettings", latencySettings);

            GameManager gameManager = BuildGameManager(rhythmContext, latencySettings);

            foreach (GameObject root in roots)
            {
                if (root.transform != prefabs)
                {
                    root.SetActive(true);
                }
            }
            return gameManager;
        }

        private GameManager BuildGameManager(RythmContext rhythmContext, LatencySettings latencySettings)
        {
            GameObject go = Root("GameManager");
            var gameManager = go.AddComponent<GameManager>();

            var gameConfig = Asset<GameConfig>("GameConfig");
            var player = Root("Player").AddComponent<Player>();
            var levelsPlayer = Root("LevelsPlayer").AddComponent<LevelsPlayer>();
            var levelsManager = Root("LevelsManager").AddComponent<LevelsManager>();
            Set(levelsManager, "levelsPlayer", levelsPlayer);
            Set(levelsManager, "spawnEnemiesEvent", Asset<global::Utility.Events.VoidEvent>("Spawn enemies event"));
            Set(levelsManager, "enemyGroupSpawnSound", silence);

            var saveSystems = Root("SaveSystems");
            var gameSaveSystem = saveSystems.AddComponent<GameSaveSystem>();
            var settingsSaveSystem = saveSystems.AddComponent<SettingsSaveSystem>();
            Set(settingsSaveSystem, "masterVolumeSetting", Volume("Master volume", "MasterVolume"));
            Set(settingsSaveSystem, "musicVolumeSetting", Volume("Music volume", "MusicVolume"));
            Set(settingsSaveSystem, "soundEffectsVolumeSetting", Volume("Sound effects volume", "SoundEffectsVolume"));
            Set(settingsSaveSystem, "metronomeVolumeSetting", Volume("Metronome volume", "MetronomeVolume"));
            Set(settingsSaveSystem, "userLatencySettings", latencySettings);

            var chapters = Root("Chapters").transform;

            var tipsDefinitions = Root("TipsDefinitions").AddComponent<TipsDefinitions>();
            var tipsProvider = Root("TipsProvider").AddComponent<TipsProvider>();
            Set(tipsProvider, "tipsDefinitions", tipsDefinitions);
            Set(tipsProvider, "levelsManager", levelsManager);

            var introController = Root("IntroController").AddComponent<IntroController>();
            Set(introController, "photosensitivityWarningEntryAnim", Animated(introController.transform, "Photosensitivity warning"));

            var calibrationRoom = Root("RhythmCalibrationRoom").AddComponent<RhythmCalibrationRoom>();
            Set(calibrationRoom, "rhythmContext", BuildRhythmContext("Calibration RythmContext", calibrationRoom.transform));

            var songsList = Root("Custom songs list");
            songsList.SetActive(false);

            Set(gameManager, "mainMenu", mainMenu = BuildMainMenu(rhythmContext, latencySettings));
            Set(gameManager, "player", player);
            Set(gameManager, "mainMenuSong", Song("Main menu song", 120f));
            Set(gameManager, "casualLevelsSong", Song("Casual levels song", 120f));
            Set(gameManager, "segmentedGameplaySong", Song("Gameplay song", 120f));
            Set(gameManager, "rythmContext", rhythmContext);
            Set(gameManager, "steamManager", Root("SteamManager").AddComponent<SteamManager>());
            Set(gameManager, "gameConfig", gameConfig);
            Set(gameManager, "introController", introController);
            Set(gameManager, "rhythmCalibrationRoom", calibrationRoom);
            Set(gameManager, "defaultLevelsData", Asset<DefaultLevelsData>("DefaultLevelsData"));
            Set(gameManager, "backgroundController", Root("Backgrounds").AddComponent<BackgroundController>());
            Set(gameManager, "customSongsListView", songsList.AddComponent<SongsListView>());
            Set(gameManager, "tipsDefinitions", tipsDefinitions);
            Set(gameManager, "tipsProvider", tipsProvider);
            Set(gameManager, "levelsManager", levelsManager);
            Set(gameManager, "levelsPlayer", levelsPlayer);
            Set(gameManager, "commonScenarioUtility", Root("CommonScenarioUtility").AddComponent<CommonScenarioUtility>());
            Set(gameManager, "mainChaptersParent", chapters);
            Set(gameManager, "gameSaveSystem", gameSaveSystem);
            Set(gameManager, "settingsSaveSystem", settingsSaveSystem);
            return gameManager;
        }

        private RythmContext BuildRhythmContext(string name, Transform parent = null)
        {
            GameObject go = parent == null ? Root(name) : Child(parent, name);
            var context = go.AddComponent<RythmContext>();
            var timeContext = go.AddComponent<TimeContext>();
            var beatSystem = go.AddComponent<BeatSystem>();
            var queue = Child(go.transform, "TimedEventsQueue").AddComponent<TimedEventsQueue>();
            var halfBeatQueue = Child(go.transform, "HalfBeatTimedEventsQueue").AddComponent<TimedEventsQueue>();
            Set(queue, "timeContextProvider", new ValueProvider<TimeContext> { Result = context });
            Set(halfBeatQueue, "timeContextProvider", new ValueProvider<TimeContext> { Result = context });
            var triggering = go.AddComponent<TimedEventsTriggering>();
            Set(triggering, "timedEventsQueue", queue);
            var beatActions = go.AddComponent<BeatActionsManager>();
            Set(beatActions, "timedEventsTriggering", triggering);
            Set(beatActions, "timedEventsQueue", queue);
            var generator = go.AddComponent<SongBeatEventsGenerator>();
            Set(generator, "beatSystem", beatSystem);
            Set(generator, "timedEventsQueue", queue);
            Set(generator, "halfBeatTimedEventsQueue", halfBeatQueue);
            Set(generator, "rhythmContext", context);
            var soundsScheduler = go.AddComponent<BeatSoundsScheduler>();
            Set(soundsScheduler, "rhythmContext", context);

            GameObject music = Child(go.transform, "Music");
            var musicController = music.AddComponent<MusicController>();
            var songPlayer = Child(music.transform, "SongPlayer").AddComponent<SongPlayer>();
            Set(songPlayer, "songAudioSource", songPlayer.gameObject.AddComponent<AudioSource>());
            Set(songPlayer, "rhythmContext", context);
            var fadeable = Child(music.transform, "SegmentedSongPlayers").AddComponent<FadeableSegmentedSongPlayer>();
            var segmented = Child(fadeable.transform, "SegmentedSongPlayer").AddComponent<SegmentedSongPlayer>();
            Set(segmented, "audioSourceTemplate", Child(segmented.transform, "AudioSource template").AddComponent<AudioSource>());
            Set(segmented, "rhythmContext", context);
            Set(fadeable, "segmentedSongPlayer", segmented);
            Set(fadeable, "rhythmContext", context);
            Set(musicController, "songPlayer", songPlayer);
            Set(musicController, "segmentedSongPlayer", fadeable);

            Set(context, "TimeContext", timeContext);
            Set(context, "BeatSystem", beatSystem);
            Set(context, "BeatActionsManager", beatActions);
            Set(context, "TimedEventsTriggering", triggering);
            Set(context, "TimedEventsQueue", queue);
            Set(context, "HalfBeatTimedEventsQueue", halfBeatQueue);
            Set(context, "EventsGenerator", generator);
            Set(context, "LatencySettings", Asset<LatencySettings>("Latency settings"));
            Set(context, "MusicController", musicController);
            Set(context, "BeatSoundsScheduler", soundsScheduler);
            return context;
        }

        private InputManager BuildInputManager()
        {
            GameObject go = Root("InputManager");
            var inputManager = go.AddComponent<InputManager>();
            var unityInputManager = Child(go.transform, "UnityInputManager").AddComponent<UnityInputManager>();
            Set(unityInputManager, "playerInput", unityInputManager.gameObject.AddComponent<PlayerInput>());
            Set(unityInputManager, "mouseMovementTracking", unityInputManager.gameObject.AddComponent<MouseMovementTracking>());

            var gamepadIcons = Asset<GamepadIconsProvider>("Gamepad icons");
            Set(gamepadIcons, "playStationIcons", Asset<PlayStationIcons>("PlayStation icons"));
            Set(gamepadIcons, "xboxIcons", Asset<XboxIcons>("Xbox icons"));
            Set(gamepadIcons, "spriteAssetTemplate", Asset<TMP_SpriteAsset>("Sprite asset template"));
            var desktopIcons = Asset<DesktopIconsSet>("Desktop icons");
            Set(desktopIcons, "spriteAssetTemplate", Asset<TMP_SpriteAsset>("Sprite asset template"));

            var glyphGenerator = Child(go.transform, "GlyphGenerator").AddComponent<GlyphGenerator>();
            Set(glyphGenerator, "renderCamera", glyphGenerator.gameObject.AddComponent<Camera>());
            Set(glyphGenerator, "label", Child(glyphGenerator.transform, "Label", true).AddComponent<TextMeshProUGUI>());

            Set(inputManager, "defaultDesktopScheme", "Keyboard&Mouse");
            Set(inputManager, "defaultGamepadScheme", "Gamepad");
            Set(inputManager, "alternativeGamepadScheme", "Gamepad");
            Set(inputManager, "gamepadIcons", gamepadIcons);
            Set(inputManager, "unityInputManager", unityInputManager);
            Set(inputManager, "desktopIcons", desktopIcons);
            Set(inputManager, "glyphGenerator", glyphGenerator);
            return inputManager;
        }

        private MainMenu BuildMainMenu(RythmContext rhythmContext, LatencySettings latencySettings)
        {
            GameObject canvas = Root("Main menu canvas", true);
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasScaler>();
            var menu = canvas.AddComponent<MainMenu>();
            Set(menu, "rhythmContext", rhythmContext);
            Set(menu, "userLatencySettings", latencySettings);
            return menu;
        }

        // ---- small pieces ----

        private EntryAnimation Animated(Transform parent, string name)
        {
            GameObject go = Child(parent, name, true);
            var animation = go.AddComponent<EntryAnimation>();
            Set(animation, "target", go.GetComponent<RectTransform>());
            return animation;
        }

        private VolumeControl Volume(string name, string parameter)
        {
            var volume = Asset<VolumeControl>(name);
            Set(volume, "AudioMixerGroup", mixer.FindMatchingGroups("Master")[0]);
            Set(volume, "volumeParameter", parameter);
            mixer.SetFloat(parameter, 0f);
            return volume;
        }

        /// <summary>
        /// A song of one silent segment of eight beats.
        /// </summary>
        private SegmentedSong Song(string name, float bpm)
        {
            var song = Asset<SegmentedSong>(name);
            int frequency = 44100;
            var clip = AudioClip.Create(name + " segment", (int)(frequency * 8 * 60f / bpm), 2, frequency, false);
            song.Init(bpm, 0f, null, new[] { new SegmentedSong.Segment(clip, MusicIntensity.Medium) });
            return song;
        }

        private static T Asset<T>(string name) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        private GameObject Root(string name, bool ui = false)
        {
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.SetActive(false);
            roots.Add(go);
            return go;
        }

        private static GameObject Child(Transform parent, string name, bool ui = false)
        {
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Sets a serialized field, as the engine's scene loading does; a [field: SerializeField]
        /// property is found by its name.
        /// </summary>
        public static void Set(object target, string name, object value) => Field(target, name).SetValue(target, value);

        public static object Get(object target, string name) => Field(target, name).GetValue(target);

        private static FieldInfo Field(object target, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, flags) ?? type.GetField($"<{name}>k__BackingField", flags);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }
    }
}
