// Stand-in for the game's main scene. The engine loads the scene file and sets every serialized
// field before any Awake; the scene files are not part of this repository, so this builds the root
// objects in code, fills their private [SerializeField] fields by reflection (as the engine's scene
// loading does), and only then activates the roots. Art is left blank (null sprites), music is
// silent clips, sounds are an empty SoundEffect, and assets are ScriptableObject instances made here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameplayBackgrounds;
using MibeNo.Audio;
using MibeNo.CharacterActionsSystem;
using MibeNo.MovementSystems;
using MibeNo.UI;
using MibeNo.UI.Animations;
using MibeNo.Utility;
using NewSaveSystem;
using SettingsScreenSystem;
using SongConfigurationUIElements;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using ValvaZa.CustomSongs;
using ValvaZa.DiscoSamurai.Keychains.UnlockConditions;
using ValvaZa.Tips;

namespace MibeNo.Host
{
    /// <summary>
    /// Holds the shared assets and bookkeeping that the many private builders read, so one Build
    /// call wires every component to the same sound, mixer, icons, popup creators and game config.
    /// Build is meant to run once: Root creates each root inactive, and only Build's closing loop
    /// switches them on, after every field below has been set.
    /// </summary>
    internal sealed class SceneBuilder
    {
        /// <summary>
        /// Every object made by Root, in the order Root was called. Build's closing loop switches
        /// them on in this same order, so reordering the Root calls changes which roots wake first.
        /// </summary>
        private readonly List<GameObject> roots = new List<GameObject>();
        /// <summary>
        /// Roots that Build's activation loop must leave off: the prefab holder and the gameplay
        /// player template. As a set, adding the same root twice has no effect, and the membership
        /// test in the loop is a hash lookup.
        /// </summary>
        private readonly HashSet<GameObject> inactiveRoots = new HashSet<GameObject>();
        /// <summary>
        /// Parent of every template object (popups, particles, gameplay logic, gameplay UI, timing
        /// slider and others). It is assigned first in Build because PopupTemplate and Button are
        /// called with it a few steps later.
        /// </summary>
        private Transform prefabs;
        /// <summary>
        /// The single SoundEffect handed to every sound field: explicit ones such as the spawn
        /// sound and the electric floor's countdown, and every empty one found by Leaves or
        /// FillParts. All of them end up holding this one instance.
        /// </summary>
        private SoundEffect silence;
        /// <summary>
        /// The one mixer behind all volume controls and mixer-group fields. Each lookup takes
        /// FindMatchingGroups("Master")[0], so it needs at least one match.
        /// </summary>
        private AudioMixer mixer;
        /// <summary>
        /// Shared by the input manager and by the gamepad half of every input icon that InputIcon
        /// makes, so it must be set before BuildInputManager and any screen builder runs.
        /// </summary>
        private GamepadIconsProvider gamepadIcons;
        /// <summary>
        /// Built in Build with a popup template and a button, both under the inactive prefab
        /// holder. It is then handed to the common popups creator, the tutorial popups, the
        /// scenario utility, the song configuration screen and the keychains screen.
        /// </summary>
        private PopupCreator popupCreator;
        /// <summary>
        /// Wraps popupCreator and is given to the main menu, title screen, pause screen, music
        /// selection and difficulty screen. It therefore has to exist before BuildGameManager
        /// builds any of them.
        /// </summary>
        private CommonPopupsCreator commonPopupsCreator;
        /// <summary>
        /// One config asset read by the player's flow loader, the time window managers, the enemies
        /// directors and the keychains screen. BuildLevels replaces its Keychains array, and every
        /// holder of this instance then sees those keychains.
        /// </summary>
        private GameConfig gameConfig;
        /// <summary>
        /// Stays null until BuildGameManager assigns it inside the Set call that gives the menu to
        /// the game manager. MainMenuShown reads it afterwards.
        /// </summary>
        private MainMenu mainMenu;

        /// <summary>
        /// Before Build, mainMenu is null and the &amp;&amp; stops the evaluation, so no reflection
        /// runs and the result is false. After Build it is true only while the menu object is
        /// active in the hierarchy and the menu's private "shown" field, read through Get, holds
        /// true. The cast requires that field to be a bool.
        /// </summary>
        public bool MainMenuShown => mainMenu != null && mainMenu.gameObject.activeInHierarchy && (bool)Get(mainMenu, "shown");

        /// <summary>
        /// Builds the scene with every root inactive, then activates the roots in order, so each
        /// Awake sees its fields set, as after the engine's scene load.
        /// </summary>
        public GameManager Build()
        {
            // Prefabs live under an inactive holder, so they never wake; Instantiate copies them.
            prefabs = Root("[Prefabs]", active: false).transform;
            // The layer settings name the layer that destructible objects move themselves onto.
            LayerMask.SetLayerName(InteractiveEnvironmentLayer, "InteractiveEnvironment");
            // These shared assets come first because later helpers read the fields: Volume uses
            // mixer, Leaves and FillParts use silence, InputIcon uses gamepadIcons, and the
            // keychains screen uses gameConfig.
            silence = Asset<SoundEffect>("Silence");
            mixer = Asset<AudioMixer>("Mixer");
            // Made before any builder runs. BuildLevels later fills its Keychains array, and the
            // keychains select screens take this same instance.
            gameConfig = Asset<GameConfig>("GameConfig");
            // The icons provider gets its three sub-assets here, once. Every consumer then shares
            // the fully filled provider instead of each building its own.
            gamepadIcons = Asset<GamepadIconsProvider>("Gamepad icons");
            Set(gamepadIcons, "playStationIcons", Asset<PlayStationIcons>("PlayStation icons"));
            Set(gamepadIcons, "xboxIcons", Asset<XboxIcons>("Xbox icons"));
            Set(gamepadIcons, "spriteAssetTemplate", Asset<TMP_SpriteAsset>("Sprite asset template"));
            // The popup creator's template and button live under the prefab holder. They stay
            // inactive because that holder is listed in inactiveRoots.
            popupCreator = Asset<PopupCreator>("Popup creator");
            Set(popupCreator, "popupTemplatePrefab", PopupTemplate(prefabs, "Popup"));
            // Button adds a FloatingButton with its image, pointer events, hover, canvas group, a
            // localized "Text" child and an input icon. Leaves then fills that button's remaining
            // plain fields.
            Set(popupCreator, "buttonPrefab", Button(prefabs, "Popup button"));
            // Must come after the popup creator exists, because its only wiring here is that
            // creator.
            commonPopupsCreator = Asset<CommonPopupsCreator>("Common popups creator");
            Set(commonPopupsCreator, "popupCreator", popupCreator);

            // The order is master, music, sound effects, metronome. BuildGameManager hands them to
            // the settings save system by index 0 to 3, and BuildSettingsScreen pairs index i with
            // the same position in its volumeNames list. Adding or moving an entry means changing
            // both places.
            var volumes = new[]
            {
                Volume("Master volume", "MasterVolume"), Volume("Music volume", "MusicVolume"),
                Volume("Sound effects volume", "SoundEffectsVolume"), Volume("Metronome volume", "MetronomeVolume")
            };
            // One latency settings asset shared by the gameplay rhythm context, the settings save
            // system and the main menu. The calibration room gets a separate asset.
            var latencySettings = Asset<LatencySettings>("User latency settings");

            // The first root made, so it is the first one switched on by Build's closing loop.
            Root("SmoothDSP").AddComponent<SmoothDSP>();
            // An EventSystem on a root of its own. Nothing in this file wires it to any other
            // component.
            Root("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            // The gameplay rhythm context is built before the input manager and game manager,
            // because the player, the main menu, the gameplay templates and the dialogue all take
            // it or its TimeContext.
            RythmContext rhythmContext = BuildRhythmContext(Root("RythmContext"), latencySettings);
            // Has to follow the shared asset setup above, because the input manager takes the
            // gamepadIcons field.
            BuildInputManager();
            // A vibrations controller on its own root, added bare. Nothing here sets its fields.
            Root("GamepadVibrations").AddComponent<GamepadVibrationsController>();
            // The transitions canvas is a root of its own, made before the game manager's roots.
            BuildTransitions();
            // Creates most of the remaining roots (cameras, levels, save systems, intro,
            // calibration room, main menu, player, Levels) and sets every field of the game
            // manager.
            GameManager gameManager = BuildGameManager(rhythmContext, latencySettings, volumes);
            // The debug canvas is created only if Debug.isDebugBuild is already true while Build
            // runs. Changing that value after Build does not add or remove these objects.
            if (Debug.isDebugBuild)
            {
                // Made after the game manager's roots, so the debug canvas is switched on after
                // them.
                BuildDebugUI();
            }

            // Switches on every root except those registered as inactive, in creation order. The
            // [Prefabs] holder and the root-level player template stay off, and so do objects that
            // were made with SetActive(false) under an active root, such as the level templates.
            foreach (GameObject root in roots.Where(x => !inactiveRoots.Contains(x)))
            {
                // Switching on only here guarantees that every Set above has happened before any
                // component on any root wakes.
                root.SetActive(true);
            }
            // Program ignores this return value and only reads MainMenuShown.
            return gameManager;
        }

        // ---- the game's root objects ----

        private GameManager BuildGameManager(RythmContext rhythmContext, LatencySettings latencySettings, VolumeControl[] volumes)
        {
            // The first root made in this method, so the game manager wakes before the cameras,
            // levels and menus created after it.
            var gameManager = Root("GameManager").AddComponent<GameManager>();

            // Returns the background controller, which the game manager and the level transitions
            // both receive. It also creates the Main Camera and UICamera roots.
            BackgroundController backgroundController = BuildCameras();
            // LevelsPlayer and LevelsManager are separate roots; the manager receives the player
            // through the field set next.
            var levelsPlayer = Root("LevelsPlayer").AddComponent<LevelsPlayer>();
            var levelsManager = Root("LevelsManager").AddComponent<LevelsManager>();
            Set(levelsManager, "levelsPlayer", levelsPlayer);
            // The spawn event asset is stored on the levels manager. BuildGameplayLogicTemplate
            // later reads it back through levelsManager.SpawnEnemiesEvent for the fight manager
            // and the ordered beat events.
            Set(levelsManager, "spawnEnemiesEvent", Asset<global::Utility.Events.VoidEvent>("Spawn enemies event"));
            Set(levelsManager, "enemyGroupSpawnSound", silence);
            // One particle template under the prefab holder is given to both spawn-particle
            // fields, so progress and finish share a single template.
            var spawnParticles = Child(prefabs, "Enemy spawn particles").AddComponent<ParticleSystem>();
            Set(levelsManager, "spawnProgressParticlesPrefab", spawnParticles);
            Set(levelsManager, "spawnFinishedParticlesPrefab", spawnParticles);

            // Both save systems sit on this one root. GameSaveSystem is added at the end of this
            // method, when the game manager is given it.
            GameObject saveSystems = Root("SaveSystems");
            // Takes the four volume controls by position (0 master, 1 music, 2 sound effects, 3
            // metronome), matching the array built in Build.
            var settingsSaveSystem = saveSystems.AddComponent<SettingsSaveSystem>();
            Set(settingsSaveSystem, "masterVolumeSetting", volumes[0]);
            Set(settingsSaveSystem, "musicVolumeSetting", volumes[1]);
            Set(settingsSaveSystem, "soundEffectsVolumeSetting", volumes[2]);
            Set(settingsSaveSystem, "metronomeVolumeSetting", volumes[3]);
            Set(settingsSaveSystem, "userLatencySettings", latencySettings);

            // Tip definitions and provider are separate roots. The definitions' list is filled
            // further down, once the levels exist to use as minimum-level conditions.
            var tipsDefinitions = Root("TipsDefinitions").AddComponent<TipsDefinitions>();
            var tipsProvider = Root("TipsProvider").AddComponent<TipsProvider>();
            Set(tipsProvider, "tipsDefinitions", tipsDefinitions);
            // The tips provider is given the levels manager along with the definitions.
            Set(tipsProvider, "levelsManager", levelsManager);

            // Canvas makes a root with a RectTransform, a Canvas and a CanvasScaler. The intro
            // controller sits on that root.
            GameObject introCanvas = Canvas("Intro canvas");
            var introController = introCanvas.AddComponent<IntroController>();
            // The warning child gets an EntryAnimation targeting its own transform, and that
            // animation becomes the controller's field.
            Set(introController, "photosensitivityWarningEntryAnim", Animated(Child(introCanvas.transform, "Photosensitivity warning", true)));

            // The calibration room has its own rhythm context, with latency settings of its own that
            // calibration copies the user's into (so Discard leaves the user's as they were), and
            // a player made as the gameplay player is; the game switches the room off in
            // GameManager.Start until calibration opens it.
            GameObject room = Root("RhythmCalibrationRoom");
            // The room's controller sits on the root, and its rhythm context and player are
            // children of it. Switching off the root therefore switches off all of them together.
            var calibrationRoom = room.AddComponent<RhythmCalibrationRoom>();
            // A second, full rhythm context with its own queues, beat system and music players. It
            // takes its own latency settings asset rather than the user's.
            RythmContext roomContext = BuildRhythmContext(Child(room.transform, "RythmContext"), Asset<LatencySettings>("Calibration room latency settings"));
            Set(calibrationRoom, "rhythmContext", roomContext);
            // With a parent given, BuildPlayer makes the player a plain child of the room, not an
            // inactive root, so it wakes along with the room.
            Player roomPlayer = BuildPlayer(roomContext, room.transform);
            Set(calibrationRoom, "player", roomPlayer);
            // The room's player times its swings by the room's own beat windows, with no enemies.
            GameObject combat = Child(room.transform, "Combat");
            // The time window manager, combat manager and enemies director share one "Combat"
            // child.
            var windows = combat.AddComponent<TimeWindowManager>();
            var combatManager = combat.AddComponent<CombatManager>();
            // The director is added without keeping a reference; it is fetched back with
            // GetComponent to set its game config.
            combat.AddComponent<EnemyAISystems.EnemiesDirector>();
            Set(windows, "rythmContext", roomContext);
            Set(windows, "playerActions", roomPlayer.GetComponent<PlayerActions>());
            Set(windows, "gameConfig", gameConfig);
            Set(combat.GetComponent<EnemyAISystems.EnemiesDirector>(), "gameConfig", gameConfig);
            // CombatManager's field is public and named Player; it takes the room player's object,
            // not its Player component.
            Set(combatManager, "Player", roomPlayer.gameObject);
            // Runs after the explicit Sets above, and FillParts only writes fields that are still
            // null. The explicit links therefore stay, and only the remaining component fields of
            // the Combat objects are filled from their own parts.
            Parts(combat);
            // The context and the window manager each need the other, so this back-link is set
            // after both exist. BuildRhythmContext cannot do it, because it runs before the
            // windows are made.
            Set(roomContext, "TimeWindowManager", windows);
            // Sets fields on the object returned by roomPlayer.ExternalDependencies, so these
            // links go to the room player's dependencies and not to the gameplay player's.
            Set(roomPlayer.ExternalDependencies, "combatManager", combatManager);
            Set(roomPlayer.ExternalDependencies, "timeWindowManager", windows);

            // The assignment inside the call stores the menu in the mainMenu field, for
            // MainMenuShown and for the songs list lookup further down, while also handing it to
            // the game manager.
            Set(gameManager, "mainMenu", mainMenu = BuildMainMenu(rhythmContext, latencySettings, volumes));
            // Without a parent the player becomes an inactive root under the name "Player",
            // registered in inactiveRoots so Build never switches it on.
            Set(gameManager, "player", BuildPlayer(rhythmContext));
            // The gameplay logic and gameplay UI templates are built under the prefab holder and
            // given to the game manager as its prefabs.
            Set(gameManager, "gameplayLogicPrefab", BuildGameplayLogicTemplate(rhythmContext, levelsManager));
            Set(gameManager, "gameplayUIPrefab", BuildGameplayUITemplate(volumes, rhythmContext));
            // Each Song call makes its own silent eight-beat SegmentedSong, so the three songs are
            // separate assets.
            Set(gameManager, "mainMenuSong", Song("Main menu song", 120f));
            Set(gameManager, "casualLevelsSong", Song("Casual levels song", 120f));
            Set(gameManager, "segmentedGameplaySong", Song("Gameplay song", 120f));
            Set(gameManager, "rythmContext", rhythmContext);
            // The root is created inline and its component handed straight to the game manager.
            Set(gameManager, "steamManager", Root("SteamManager").AddComponent<SteamManager>());
            Set(gameManager, "gameConfig", gameConfig);
            Set(gameManager, "introController", introController);
            Set(gameManager, "rhythmCalibrationRoom", calibrationRoom);
            Set(gameManager, "defaultLevelsData", Asset<DefaultLevelsData>("DefaultLevelsData"));
            Set(gameManager, "backgroundController", backgroundController);
            // Passes true to include inactive objects. At this point the whole main menu canvas is
            // still inactive, so without it the list view built under the level select screen
            // would not be found.
            Set(gameManager, "customSongsListView", mainMenu.GetComponentInChildren<SongsListView>(true));
            Set(gameManager, "tipsDefinitions", tipsDefinitions);
            Set(gameManager, "tipsProvider", tipsProvider);
            Set(gameManager, "levelsManager", levelsManager);
            Set(gameManager, "levelsPlayer", levelsPlayer);
            // Returns the scenario utility and passes out the first main chapter and the test
            // chapter. All of them live under the single "Chapters" object.
            CommonScenarioUtility levels = BuildLevels(levelsManager, backgroundController, out Chapter chapter, out Chapter testChapter);
            Set(gameManager, "commonScenarioUtility", levels);
            // Chapters' parent is the "Chapters" object, so this field also covers the test
            // chapter, which is added there last.
            Set(gameManager, "mainChaptersParent", chapter.transform.parent);
            Set(gameManager, "testChapter", testChapter);
            // Collects, in hierarchy order and including inactive ones, every level under
            // "Chapters": the seventeen main levels, then the test level. Tips then indexes this
            // array, so index 0 is "Level 1", 2 is "Level 3" and 5 is "Level 6".
            Set(tipsDefinitions, "tipsDefinitions", Tips(chapter.transform.parent.GetComponentsInChildren<Level>(true)));
            // No streets chapter: the code takes none (racing levels check it for null). The test
            // chapter is kept out of the chapter lists and started by a development build's T on
            // the title.
            Set(gameManager, "gameSaveSystem", saveSystems.AddComponent<GameSaveSystem>());
            // The same settings save system that received the volumes and the latency settings
            // earlier in this method.
            Set(gameManager, "settingsSaveSystem", settingsSaveSystem);
            // Build returns this component after switching on the roots.
            return gameManager;
        }

        /// <summary>
        /// The debug screens a development build holds, opened in turn with F3 during gameplay:
        /// the levels of each chapter, one button a level to jump to it, and the god mode and
        /// infinite flow switches.
        /// </summary>
        private void BuildDebugUI()
        {
            // The debug UI is its own canvas root, so it is switched on in Build's loop along with
            // the other roots.
            GameObject canvas = Canvas("Debug UI");
            canvas.AddComponent<DebugUIManager>();
            // The levels debug panel's object is a UI child of the canvas.
            var levels = Child(canvas.transform, "Levels debug", true).AddComponent<LevelsDebug>();
            // Item also runs Leaves on the section, so its plain fields get parts of their own
            // before the button template is added under it.
            var section = Item<LevelsDebugChapterSection>(levels.transform, "Chapter");
            // The level button template sits inside the section template, so every copy of a
            // section brings its own button template with it.
            var levelButton = Child(section.transform, "Level button", true).AddComponent<UnityEngine.UI.Button>();
            Child(levelButton.transform, "Label", true).AddComponent<TextMeshProUGUI>();
            // Each section gets a pool whose template is that section's own level button.
            Set(section, "levelButtonsPool", Pool(levelButton));
            // The chapter sections are pooled from the section built above.
            Set(levels, "chapterSectionsPool", Pool(section));
            // Runs after the pools are set, so only the panel's still-empty plain fields get new
            // children.
            Leaves(levels);
            var basic = Child(canvas.transform, "Gameplay basic debug", true).AddComponent<GameplayBasicDebug>();
            // Each switch is a Toggle on a UI child named for it.
            Set(basic, "godModeToggle", Child(basic.transform, "God mode", true).AddComponent<Toggle>());
            Set(basic, "infiniteFlowToggle", Child(basic.transform, "Infinite flow", true).AddComponent<Toggle>());
            // Fills the basic debug panel's remaining plain fields.
            Leaves(basic);
        }

        /// <summary>
        /// Assembles a complete rhythm context on one object and its children and returns it. It is
        /// called once for gameplay and once for the calibration room, so the two never share
        /// queues, beat systems or music players. It touches no instance state, which is why it can
        /// be static.
        /// </summary>
        internal static RythmContext BuildRhythmContext(GameObject go, LatencySettings latencySettings)
        {
            var context = go.AddComponent<RythmContext>();
            var timeContext = go.AddComponent<TimeContext>();
            var beatSystem = go.AddComponent<BeatSystem>();
            // Two separate queues, one filled with beat events and one with half-beat events. Only
            // the first is given to the triggering and the beat actions manager.
            var queue = Child(go.transform, "TimedEventsQueue").AddComponent<TimedEventsQueue>();
            var halfBeatQueue = Child(go.transform, "HalfBeatTimedEventsQueue").AddComponent<TimedEventsQueue>();
            // The queues reach their time source through a provider whose Result is the rhythm
            // context object itself, not the TimeContext component added beside it.
            Set(queue, "timeContextProvider", new ValueProvider<TimeContext> { Result = context });
            Set(halfBeatQueue, "timeContextProvider", new ValueProvider<TimeContext> { Result = context });
            // The triggering reads only the full-beat queue.
            var triggering = go.AddComponent<TimedEventsTriggering>();
            Set(triggering, "timedEventsQueue", queue);
            // The beat actions manager gets both the triggering and the same full-beat queue.
            var beatActions = go.AddComponent<BeatActionsManager>();
            Set(beatActions, "timedEventsTriggering", triggering);
            Set(beatActions, "timedEventsQueue", queue);
            // The events generator reads the beat system and writes into both queues, and it also
            // links back to the context.
            var generator = go.AddComponent<SongBeatEventsGenerator>();
            Set(generator, "beatSystem", beatSystem);
            Set(generator, "timedEventsQueue", queue);
            Set(generator, "halfBeatTimedEventsQueue", halfBeatQueue);
            Set(generator, "rhythmContext", context);
            // The sounds scheduler links only to the context.
            var soundsScheduler = go.AddComponent<BeatSoundsScheduler>();
            Set(soundsScheduler, "rhythmContext", context);

            // All music players hang under one "Music" child. The controller reaches them through
            // the two fields set at the end of this block.
            GameObject music = Child(go.transform, "Music");
            var musicController = music.AddComponent<MusicController>();
            var songPlayer = Child(music.transform, "SongPlayer").AddComponent<SongPlayer>();
            // The song player's AudioSource is added to its own object.
            Set(songPlayer, "songAudioSource", songPlayer.gameObject.AddComponent<AudioSource>());
            Set(songPlayer, "rhythmContext", context);
            // The segmented player sits under the fadeable player, which wraps it. The
            // controller's segmented-player field receives the fadeable wrapper, not the inner
            // player.
            var fadeable = Child(music.transform, "SegmentedSongPlayers").AddComponent<FadeableSegmentedSongPlayer>();
            var segmented = Child(fadeable.transform, "SegmentedSongPlayer").AddComponent<SegmentedSongPlayer>();
            // The segmented player gets a child AudioSource as a template rather than a source of
            // its own.
            Set(segmented, "audioSourceTemplate", Child(segmented.transform, "AudioSource template").AddComponent<AudioSource>());
            Set(segmented, "rhythmContext", context);
            Set(fadeable, "segmentedSongPlayer", segmented);
            Set(fadeable, "rhythmContext", context);
            Set(musicController, "songPlayer", songPlayer);
            Set(musicController, "segmentedSongPlayer", fadeable);

            // The context's fields are filled last, once every part exists. The TimeContext set
            // here is what BuildPlayer, the gameplay logic template and the dialogue later read
            // through rhythmContext.TimeContext, so this has to run before those builders.
            Set(context, "TimeContext", timeContext);
            Set(context, "BeatSystem", beatSystem);
            Set(context, "BeatActionsManager", beatActions);
            Set(context, "TimedEventsTriggering", triggering);
            Set(context, "TimedEventsQueue", queue);
            Set(context, "HalfBeatTimedEventsQueue", halfBeatQueue);
            Set(context, "EventsGenerator", generator);
            // Each context keeps whichever latency settings asset it was given: the user's for
            // gameplay, a separate one for the calibration room.
            Set(context, "LatencySettings", latencySettings);
            Set(context, "MusicController", musicController);
            Set(context, "BeatSoundsScheduler", soundsScheduler);
            // The returned context still lacks its TimeWindowManager; callers set that once a
            // window manager exists.
            return context;
        }

        /// <summary>
        /// Builds the input manager with its Input System bridge, desktop icons and glyph generator
        /// on one root.
        /// </summary>
        private void BuildInputManager()
        {
            GameObject go = Root("InputManager");
            // The input manager is on the root, and the Input System pieces are on a child.
            var inputManager = go.AddComponent<InputManager>();
            var unityInputManager = Child(go.transform, "UnityInputManager").AddComponent<UnityInputManager>();
            // PlayerInput shares the child object with UnityInputManager, which is given it a few
            // lines below.
            var playerInput = unityInputManager.gameObject.AddComponent<PlayerInput>();
            // The component points at the game's input actions asset, the one InputMaster is made from.
            playerInput.actions = (InputActionAsset)Get(new InputMaster(), "asset");
            // With this set, PlayerInput does not change control scheme on its own when another
            // device is used; scheme changes are left to the game's code.
            playerInput.neverAutoSwitchControlSchemes = true;
            Set(unityInputManager, "playerInput", playerInput);
            // Mouse movement tracking is added to the same child object.
            Set(unityInputManager, "mouseMovementTracking", unityInputManager.gameObject.AddComponent<MouseMovementTracking>());

            // The desktop icon set is a fresh asset that gets the same kind of sprite template as
            // the gamepad icons, though as a separate instance.
            var desktopIcons = Asset<DesktopIconsSet>("Desktop icons");
            Set(desktopIcons, "spriteAssetTemplate", Asset<TMP_SpriteAsset>("Sprite asset template"));

            // The glyph generator has its own Camera on its own object, plus a UI label child to
            // render through it.
            var glyphGenerator = Child(go.transform, "GlyphGenerator").AddComponent<GlyphGenerator>();
            Set(glyphGenerator, "renderCamera", glyphGenerator.gameObject.AddComponent<Camera>());
            Set(glyphGenerator, "label", Child(glyphGenerator.transform, "Label", true).AddComponent<TextMeshProUGUI>());

            // The scheme names are the control-scheme groups of the game's input actions.
            Set(inputManager, "defaultDesktopScheme", "Keyboard&Mouse");
            // The default and the alternative gamepad scheme are both set to the same "Gamepad"
            // group.
            Set(inputManager, "defaultGamepadScheme", "Gamepad");
            Set(inputManager, "alternativeGamepadScheme", "Gamepad");
            // The shared gamepadIcons asset, made in Build before this method runs.
            Set(inputManager, "gamepadIcons", gamepadIcons);
            Set(inputManager, "unityInputManager", unityInputManager);
            Set(inputManager, "desktopIcons", desktopIcons);
            // The input manager's links are complete once the glyph generator is set.
            Set(inputManager, "glyphGenerator", glyphGenerator);
        }

        /// <summary>
        /// Builds the screen transitions canvas: a cover animation and the sword cut's two halves
        /// and slash.
        /// </summary>
        private void BuildTransitions()
        {
            // Its own canvas root, switched on in Build's loop with the others.
            GameObject canvas = Canvas("Transitions canvas");
            var transitions = canvas.AddComponent<ScreenTransitionsManager>();
            // The cover child's EntryAnimation becomes the transitions manager's background.
            Set(transitions, "background", Animated(Child(canvas.transform, "Cover", true)));

            // The sword cut transition sits on the same canvas object as the manager.
            var swordCut = canvas.AddComponent<SwordCutTransition>();
            Set(swordCut, "upperHalf", Child(canvas.transform, "Upper half", true).transform);
            Set(swordCut, "lowerHalf", Child(canvas.transform, "Lower half", true).transform);
            // The slash is an Image on a UI child.
            Set(swordCut, "slash", Child(canvas.transform, "Slash", true).AddComponent<Image>());
        }

        // ---- levels and gameplay ----

        /// <summary>
        /// The main camera, with its Cinemachine brain (a linear default blend, no custom blends)
        /// and post-processing volume, the gameplay backgrounds drawn under it (the racing levels'
        /// skyline) that its controller hides while the calibration room shows, and the camera of
        /// the screen-space UI.
        /// </summary>
        private BackgroundController BuildCameras()
        {
            // The game's main camera root. It is tagged "MainCamera", the tag that Unity's
            // Camera.main looks for.
            GameObject go = Root("Main Camera");
            go.tag = "MainCamera";
            go.AddComponent<Camera>();
            // Setting only the curve of m_DefaultBlend, a blend definition held by the brain,
            // gives it a straight 0-to-1 curve.
            var brain = go.AddComponent<Cinemachine.CinemachineBrain>();
            brain.m_DefaultBlend.m_CustomCurve = AnimationCurve.Linear(0, 0, 1, 1);
            // The brain gets a blender settings asset, and its list is then emptied, so no pair of
            // cameras has a custom blend and the default blend applies throughout.
            brain.m_CustomBlends = Asset<Cinemachine.CinemachineBlenderSettings>("Camera blends");
            brain.m_CustomBlends.m_CustomBlends = new Cinemachine.CinemachineBlenderSettings.CustomBlend[0];
            // Reading volume.profile gives the volume a profile instance of its own, and the
            // vignette and chromatic aberration overrides are added to it.
            var volume = go.AddComponent<UnityEngine.Rendering.Volume>();
            volume.profile.Add<UnityEngine.Rendering.Universal.Vignette>();
            volume.profile.Add<UnityEngine.Rendering.Universal.ChromaticAberration>();
            // The post-processing and camera controllers share the main camera's object with the
            // Volume.
            go.AddComponent<PostProcessingController>();
            var cameraController = go.AddComponent<MainCameraController>();
            // A separate root tagged "UICamera" with a Camera of its own.
            GameObject uiCamera = Root("UICamera");
            uiCamera.tag = "UICamera";
            uiCamera.AddComponent<Camera>();

            // The background controller is a child of the main camera, so it exists only once the
            // camera root does.
            var backgrounds = Child(go.transform, "Backgrounds").AddComponent<BackgroundController>();
            var skyline = Child(backgrounds.transform, "Skyline").AddComponent<ParalaxBackground>();
            // "Content" is the first child of Skyline, so the GetChild(0) that follows finds it.
            // This puts the buildings template under Content, and reordering these lines would
            // change which object that template is parented to.
            Set(skyline, "content", Child(skyline.transform, "Content").transform);
            Set(skyline, "buildingsTemplate", Child(skyline.transform.GetChild(0), "Buildings"));
            // The fog gets a material built from a null shader.
            var fog = Child(skyline.transform, "Fog").AddComponent<FogController>();
            Set(fog, "material", new Material((Shader)null));
            // The fog controller is linked into the skyline after it exists.
            Set(skyline, "fogController", fog);
            ((SerializableDictionaryLib.SerializableDictionary<ParalaxBackgroundDefinition, ParalaxBackground>)Get(backgrounds, "paralaxBackgrounds")).Add(Asset<ParalaxBackgroundDefinition>("Skyline"), skyline);
            // The camera controller's backgrounds field takes the object, not the controller
            // component.
            Set(cameraController, "backgrounds", backgrounds.gameObject);
            // Returned to BuildGameManager, which hands it to the game manager and, through
            // BuildLevels, to the level transitions.
            return backgrounds;
        }

        /// <summary>
        /// The levels of the game: five chapters of seventeen default levels in all (finishing one
        /// unlocks the next; the game config opens the second and third keychain slots with the
        /// third and fifth chapter), with the scenario utility the levels find above them (its
        /// popups and tutorial popups), and the level transitions and lights that levels are placed
        /// and lit with. The challenge of each level but the first unlocks one of the game's
        /// sixteen keychains. The test chapter has one level.
        /// </summary>
        private CommonScenarioUtility BuildLevels(LevelsManager levelsManager, BackgroundController backgroundController, out Chapter chapter, out Chapter testChapter)
        {
            // The Levels root holds the scenario utility, the transitions, the lights and every
            // chapter.
            GameObject go = Root("Levels");
            var utility = go.AddComponent<CommonScenarioUtility>();
            Set(utility, "popupCreator", popupCreator);
            // The tutorial popup content is a template under the prefab holder, with its own video
            // player and text input processor.
            var tutorialContent = Item<TutorialPopupContent>(prefabs, "Tutorial popup content");
            Set(tutorialContent, "defaultVideoPlayer", tutorialContent.gameObject.AddComponent<UnityEngine.Video.VideoPlayer>());
            Set(tutorialContent, "textInputActionsProcessor", tutorialContent.gameObject.AddComponent<TextInputActionsProcessor>());
            // Tutorial popups share popupCreator and use the content template above.
            var tutorialPopups = Asset<TutorialPopupsCreator>("Tutorial popups creator");
            Set(tutorialPopups, "popupCreator", popupCreator);
            Set(tutorialPopups, "tutorialPopupContentPrefab", tutorialContent);
            Set(tutorialPopups, "okLString", new UnityEngine.Localization.LocalizedString("UI", "Ok"));
            // The scenario utility reaches the tutorial popups through this field.
            Set(utility, "tutorialPopupCreator", tutorialPopups);

            // One light controller with a directional light, used by both the level transitions
            // and the levels manager.
            var lightController = Child(go.transform, "Lights").AddComponent<LightController>();
            Set(lightController, "directionalLight", Child(lightController.transform, "Directional light").AddComponent<Light>());
            // The level transitions use the background controller from BuildCameras together with
            // the light controller.
            var transitions = go.AddComponent<LevelTransitions>();
            Set(transitions, "backgroundController", backgroundController);
            Set(transitions, "lightController", lightController);
            // The levels manager receives the same transitions and light controller instances.
            Set(levelsManager, "levelTransitions", transitions);
            Set(levelsManager, "lightController", lightController);
            // Each default level gets a copy of the electric floor manager for its hazards.
            var electricFloorManager = Child(prefabs, "Electric floor manager").AddComponent<ElectricFloorManager>();
            // Leaves runs before the explicit sound array is set. Array-typed fields are never
            // filled by Leaves anyway, since only exact leaf types qualify.
            Leaves(electricFloorManager);
            // The levels manager holds the template that the default levels copy.
            Set(levelsManager, "electricFloorManagerPrefab", electricFloorManager);
            // Its countdown plays one sound for each of the last three beats.
            Set(electricFloorManager, "electricExplosionSounds", new[] { silence, silence, silence });

            // The parent of every chapter, the test chapter included. BuildGameManager reads it
            // back through chapter.transform.parent.
            Transform chapters = Child(go.transform, "Chapters").transform;
            // Sixteen keychain types, one for each level after the first. The order here decides
            // which level unlocks which keychain.
            Type[] keychains =
            {
                typeof(ExtraDashKeychain), typeof(FlowOnStartKeychain), typeof(ExtraFlowGainKeychain), typeof(FlowOnDamageKeychain),
                typeof(LongerStunKeychain), typeof(KickExtraRangeKeychain), typeof(KickMarkCritKeychain), typeof(ThrowBetterCritKeychain),
                typeof(HeavyAttackExtraRangeKeychain), typeof(HeavyAttackFlowOnKillKeychain), typeof(HeavyAttackExtraBalanceDmgKeychain),
                typeof(EnemiesExtraDropKeychain), typeof(LowHealthDmgBoostKeychain), typeof(ComboStreakBoostFlowKeychain),
                typeof(BulletParryBalanceDamageKeychain), typeof(PistolExtraDamageKeychain)
            };
            // A fresh array of sixteen empty slots replaces the config's list. The loop below
            // fills each slot, because seventeen levels minus the first one gives exactly sixteen.
            Set(gameConfig, "Keychains", new Keychain[keychains.Length]);
            // The first level holds no keychain: the keychains (and their tutorial) come with the
            // second.
            int[] levelsPerChapter = { 3, 3, 3, 4, 4 };
            // index runs one behind the level count: the first level has index -1 and is named
            // "Level 1" (index + 2). The second has index 0 and gets keychains[0], and the
            // seventeenth has index 15 and gets the last keychain.
            int index = -1;
            // Cleared here so that the ??= below can set it on the first pass only.
            chapter = null;
            for (int i = 0; i < levelsPerChapter.Length; i++)
            {
                // Each chapter is called "Chapter N" with localization key "chapter_N", so the
                // counter starts at 1.
                Chapter next = Chapter(chapters, $"Chapter {i + 1}", $"chapter_{i + 1}");
                // Takes a value on the first iteration only, so the out parameter ends up holding
                // Chapter 1.
                chapter ??= next;
                // j and index advance together in the loop's iterator, which still runs after the
                // continue below, so index keeps counting across chapters. With 3, 3, 3, 4, 4
                // levels it goes from -1 to 15.
                for (int j = 0; j < levelsPerChapter[i]; j++, index++)
                {
                    // Every level, the first one included, is created as an inactive template
                    // under its chapter before the keychain check.
                    DefaultLevel level = DefaultLevel(next.transform, $"Level {index + 2}");
                    // Only the very first level has index -1; it gets no keychain and no challenge
                    // condition.
                    if (index < 0)
                    {
                        continue;
                    }
                    // Created with the non-generic CreateInstance from the type in the array.
                    var keychain = (Keychain)ScriptableObject.CreateInstance(keychains[index]);
                    // The keychain's name and id are both the class name; the localization keys
                    // add "_name" and "_description" to it.
                    keychain.name = keychains[index].Name;
                    Set(keychain, "id", keychains[index].Name);
                    Set(keychain, "localizedName", new UnityEngine.Localization.LocalizedString("Keychains", keychains[index].Name + "_name"));
                    Set(Get(keychain, "descriptionLString"), "localizedString", new UnityEngine.Localization.LocalizedString("Keychains", keychains[index].Name + "_description"));
                    // Slot index in the config matches the keychains array index, so the config's
                    // order follows level order.
                    gameConfig.Keychains[index] = keychain;
                    // The level's keychain is the same asset that sits in the config's list.
                    Set(level, "keychainToUnlock", keychain);
                    // The challenges take the game's condition types in turn, from the one a level
                    // without a fight meets (not getting hit) on.
                    Set(Get(level, "keychainUnlockCondition"), "unlockConditionType",
                        (KeychainUnlockConditionType)((index + (int)KeychainUnlockConditionType.DontGetHit) % Enum.GetValues(typeof(KeychainUnlockConditionType)).Length));
                }
            }
            // The test chapter, after the main ones under the same parent, of which the game keeps
            // it out: one level with no keychain.
            testChapter = Chapter(chapters, "Test chapter", "chapter_test");
            // The test level gets no keychain and no challenge condition.
            DefaultLevel(testChapter.transform, "Test level");
            // The chapters were passed out through the out parameters, so only the scenario
            // utility is returned.
            return utility;
        }

        /// <summary>
        /// A chapter with its song, its name and the key of its localized name.
        /// </summary>
        private Chapter Chapter(Transform chapters, string name, string key)
        {
            // The chapter's object is a plain child of "Chapters".
            var chapter = Child(chapters, name).AddComponent<Chapter>();
            // Every chapter gets its own silent 120 BPM song.
            Set(chapter, "song", Song($"{name} song", 120f));
            Set(chapter, "devName", name);
            Set(chapter, "localizedName", new UnityEngine.Localization.LocalizedString("Chapters", key));
            // Tint is white for every chapter.
            Set(chapter, "chapterSlideTint", Color.white);
            // The chapter's levels are added under this object by the caller.
            return chapter;
        }

        /// <summary>
        /// The tips the death screen picks from, each shown from a level of the game on.
        /// </summary>
        private static List<TipDefinition> Tips(Level[] levels)
        {
            // Four tips; each has one minimum-level condition pointing at a level taken from the
            // array passed in.
            var tips = new List<TipDefinition>();
            // Each pair is a localization key and an index into the level array, so the array
            // needs at least six entries. For example "tip_powers" with index 5 gets "Level 6".
            foreach ((string key, int from) in new[] { ("tip_beat", 0), ("tip_parry", 0), ("tip_keychains", 2), ("tip_powers", 5) })
            {
                // The condition records its kind as the name of the TipMinimumLevelCondition class
                // and holds that condition object in a separate field.
                var condition = new TipCondition();
                Set(condition, "conditionTypeName", nameof(TipMinimumLevelCondition));
                var minimumLevel = new TipMinimumLevelCondition();
                // Points at the level component itself, taken by position from the
                // hierarchy-ordered array.
                Set(minimumLevel, "minimumLevel", levels[from]);
                Set(condition, "minimumLevelCondition", minimumLevel);
                // The tip's text is the "Tips" entry for the key.
                var tip = new TipDefinition();
                Set(tip, "localizedString", new UnityEngine.Localization.LocalizedString("Tips", key));
                Set(tip, "conditions", new List<TipCondition> { condition });
                tips.Add(tip);
            }
            // The caller sets this list as the tip definitions' own "tipsDefinitions" field.
            return tips;
        }

        /// <summary>
        /// The smallest default level: an arena with its floor, camera, camera focus and player
        /// spawn point, a level config with no combat groups, and a level flow of one level event whose
        /// action ends the level. The level object is the inactive template that each play of the
        /// level copies.
        /// </summary>
        private DefaultLevel DefaultLevel(Transform chapter, string name)
        {
            // The level object is created under its chapter and switched off at once, so it never
            // wakes even after its chapter's root is switched on.
            GameObject go = Child(chapter, name);
            go.SetActive(false);
            var level = go.AddComponent<DefaultLevel>();
            // The level's dev name is its object name, such as "Level 2" or "Test level".
            Set(level, "DevName", name);
            // Each level gets its own config asset, named after the level.
            Set(level, "levelConfig", Asset<LevelConfig>(name + " config"));
            Set(level, "defaultExitDirection", Vector3.right);
            // The timeline gets one segment, made into the end-level event before it is added.
            var levelEnd = new LevelFlow.LevelFlowSegmentContainer();
            levelEnd.SetAsEndLevelEvent();
            ((LevelFlow.LevelFlowTimeline)Get(level, "timeline")).AddSegment(levelEnd);

            // The arena is a child of the level with a kinematic body, so physics does not move
            // it.
            GameObject arenaObject = Child(go.transform, "Arena");
            arenaObject.AddComponent<Rigidbody>().isKinematic = true;
            // The arena's floor, its top at the arena's height.
            GameObject floor = Child(arenaObject.transform, "Floor");
            // The floor sits on GroundLayer (8), which is the layer in the ground masks given to
            // the player's movement and dashes.
            floor.layer = GroundLayer;
            var floorCollider = floor.AddComponent<BoxCollider>();
            // A box one unit tall, centred half a unit below the floor object, spans -1 to 0 in
            // height. Its top surface is therefore at the floor's origin, and it is 40 by 40
            // across.
            floorCollider.center = Vector3.down * 0.5f;
            floorCollider.size = new Vector3(40f, 1f, 40f);
            // The arena and its enemies spawner share the arena object, and the spawner reads
            // spawn points from an empty child.
            var arena = arenaObject.AddComponent<Arena>();
            var spawner = arenaObject.AddComponent<EnemiesGroupsSpawner>();
            Set(spawner, "spawnPointsParent", Child(arenaObject.transform, "Spawn points").transform);
            Set(arena, "spawner", spawner);
            // The arena's camera looks down on it at 45 degrees, turned 45 degrees as the game's
            // movement expects of its angled top-down camera.
            Transform virtualCamera = Child(arenaObject.transform, "Virtual camera").transform;
            // Euler(45, 45, 0) tilts the camera 45 degrees down and turns it 45 degrees about the
            // vertical axis.
            virtualCamera.localRotation = Quaternion.Euler(45f, 45f, 0f);
            // Moving it 20 units back along its own rotated forward puts it at about (-10, 14.1,
            // -10) with its view toward the arena's origin.
            virtualCamera.localPosition = virtualCamera.localRotation * new Vector3(0f, 0f, -20f);
            // The Cinemachine virtual camera sits on the positioned child.
            Set(arena, "virtualCamera", virtualCamera.gameObject.AddComponent<Cinemachine.CinemachineVirtualCamera>());
            Set(arena, "playerSpawnPoint", Child(arenaObject.transform, "Player spawn point").transform);
            // The focus point's arenaCenter is the arena object's transform.
            Set(Child(arenaObject.transform, "Camera focus point").AddComponent<ArenaCameraFocusPoint>(), "arenaCenter", arenaObject.transform);
            // The level's template arena field takes the Arena component built here.
            Set(level, "levelTemplateArena", arena);
            return level;
        }

        /// <summary>
        /// The player character template, hidden in the scene and tagged as the player that trigger
        /// areas look for; gameplay spawns a copy of it. It carries the parts the game's player is
        /// made of: health with its damage and death reactions, flow with its config loader,
        /// movement, the actions with their beat-timed wrappers (the stagger, the parry, the dashes),
        /// the attacks (each on an object of its own), the effects and the model switch, with blank
        /// models and effects for the art.
        /// </summary>
        private Player BuildPlayer(RythmContext rhythmContext, Transform parent = null)
        {
            // Without a parent the player becomes an inactive root that Build leaves off. With a
            // parent, as for the calibration room, it is a plain child that wakes with that
            // parent.
            GameObject go = parent == null ? Root("Player", active: false) : Child(parent, "Player");
            // Tagged "Player" in both cases.
            go.tag = "Player";
            var player = go.AddComponent<Player>();
            // All parts are added in this list's order before any wiring, so every GetComponent
            // below finds its part. The list includes two Dash-derived kinds and several action
            // types, each on the same object.
            foreach (Type part in new[]
            {
                typeof(Rigidbody), typeof(CapsuleCollider), typeof(Animator), typeof(AnimatorStatesConfiguration), typeof(CustomAnimator),
                typeof(CharacterAnimations), typeof(CharacterAnimationEvents), typeof(PhysicsState), typeof(MibeNo.MovementSystems.CharacterMovementNew),
                typeof(MovementController), typeof(CharacterDirection), typeof(CharacterMovement), typeof(Entity), typeof(Flow),
                typeof(PlayerExternalDependencies), typeof(PlayerAttackResponder), typeof(CharacterActions),
                typeof(CharacterActionsContext), typeof(CharacterActionsController), typeof(PlayerActions), typeof(PlayerTimedActions),
                typeof(PlayerInteractions), typeof(PlayerEnvironmentInteractions), typeof(PlayerFX), typeof(PlayerModelController),
                typeof(ActionTimeState), typeof(MoveAction), typeof(AdaptiveMovementAction), typeof(Dash), typeof(PlayerDash),
                typeof(PlayerDashAction), typeof(InstantDash), typeof(Parry), typeof(ParryAction), typeof(ParrySuccess), typeof(ParrySuccessAction),
                typeof(SweepParryAction), typeof(LightAttackComboAttack), typeof(LightAttackComboAttackAction), typeof(PlayerHeavyAttack),
                typeof(ChanneledAttackAction), typeof(KickPowerAttackAction), typeof(ShootPowerAttackAction), typeof(ThrowAction),
                typeof(PowerAttackAction), typeof(ClashAction), typeof(GrabClashAction), typeof(QteGetReadyAction), typeof(PostureBreakAction),
                typeof(PlayerDeathAction), typeof(RanOverBehaviour), typeof(PlayerEntityBehaviour), typeof(Stagger), typeof(FlowConfigLoader)
            })
            {
                // The Type overload of AddComponent, used because the list is a runtime array of
                // types.
                go.AddComponent(part);
            }

            // The body stands on the ground from the object's position up, on the player's layer;
            // its movement, dashes and target detection meet the ground and find the enemies.
            go.layer = PlayerLayer;
            // The body's capsule is centred one unit above the object's origin.
            go.GetComponent<CapsuleCollider>().center = Vector3.up;
            // The new movement, the instant dash and the dash each get the ground mask
            // Mask(GroundLayer), which is 1 << 8 = 256.
            foreach (Component part in new Component[] { go.GetComponent<MibeNo.MovementSystems.CharacterMovementNew>(), go.GetComponent<InstantDash>(), go.GetComponent<Dash>() })
            {
                Set(part, "groundLayer", Mask(GroundLayer));
            }
            // The flow config loader reads the shared game config.
            Set(go.GetComponent<FlowConfigLoader>(), "gameConfig", gameConfig);
            // The player's own animator states configuration takes an asset separate from the one
            // its models share.
            Set(go.GetComponent<AnimatorStatesConfiguration>(), "animatorControllerData", Asset<AnimatorControllerData>("Player animator data"));
            // Both the rhythm context and its TimeContext go to the dependencies. The TimeContext
            // comes through the property that BuildRhythmContext filled.
            var dependencies = go.GetComponent<PlayerExternalDependencies>();
            Set(dependencies, "rythmContext", rhythmContext);
            Set(dependencies, "timeContext", rhythmContext.TimeContext);

            // Target detection in front of the character, for the parry and the attacks' dashes.
            GameObject detection = Child(go.transform, "Target detection");
            // Target detection sits on a child with a capsule of its own, which becomes a trigger
            // of radius DetectionReach (4).
            var targetDetection = detection.AddComponent<ReachableTargetDetection>();
            Set(targetDetection, "TargetDetectionCollider", detection.AddComponent<CapsuleCollider>());
            Set(targetDetection, "UserCollider", go.GetComponent<CapsuleCollider>());
            Set(targetDetection, "User", go.transform);
            // Targets are enemies and interactive objects: 1 << 10 | 1 << 11 = 1024 + 2048 = 3072.
            Set(targetDetection, "TargetsLayer", Mask(EnemiesLayer, InteractiveEnvironmentLayer));
            Set(targetDetection, "GroundLayer", Mask(GroundLayer));
            detection.GetComponent<CapsuleCollider>().isTrigger = true;
            // Set after the capsule has been handed to the detection component; both lines act on
            // the same collider.
            detection.GetComponent<CapsuleCollider>().radius = DetectionReach;

            // The model placeholders: the combat and casual models the model switch toggles, the
            // body and hair the effects tint, the shadow, and the heavy attack's charge indicators.
            // The models' animator data is baked from their controller: the states timed to the beat
            // (the QTE's get-ready pose, the light attack's strikes, the parry and the stagger).
            var model = go.GetComponent<PlayerModelController>();
            // One asset is built and shared by both models, so the combat and casual models list
            // the same beat-timed states.
            AnimatorControllerData modelData = AnimatorData("qte_get_ready", "attack_combo_1", "attack_combo_2", "attack_combo_3", "attack_combo_4",
                "parry_to_left", "parry_to_right", "stagger_pose_1", "stagger_pose_2", "stagger_pose_3", "stagger_pose_4");
            // Each pair is the model controller's field name and the child's name; the virtual
            // model is the combat one.
            foreach ((string field, string name) in new[] { ("virtualModel", "Virtual model"), ("casualModel", "Casual model") })
            {
                // Each model child gets an Animator and its own states configuration holding the
                // shared data.
                var animator = Child(go.transform, name).AddComponent<Animator>();
                Set(animator.gameObject.AddComponent<AnimatorStatesConfiguration>(), "animatorControllerData", modelData);
                Set(model, field, animator);
            }
            // One dash particle template under the prefab holder serves both the instant dash and
            // the dash.
            var instantDash = go.GetComponent<InstantDash>();
            GameObject dashParticles = Child(prefabs, "Dash particles");
            dashParticles.AddComponent<ParticleSystem>();
            Set(instantDash, "dashParticlesPrefab", dashParticles);
            Set(instantDash, "user", go.transform);
            // Finds the "Virtual model" child made by the loop above, so that loop must run first.
            Set(instantDash, "spriteModel", go.transform.Find("Virtual model"));
            Set(go.GetComponent<Dash>(), "dashParticlesPrefab", dashParticles);
            Set(go.GetComponent<Dash>(), "user", go.transform);
            // The dash shake event is a fresh asset, not shared with the other shake events.
            Set(go.GetComponent<PlayerDash>(), "cameraShakeEvent", Asset<global::Utility.Events.Vector2Event>("Camera dash shake event"));
            // The block particles child gets a ParticleSystem first. CustomUpdateParticles is then
            // added and the ParticleSystem fetched back through it, which is the same one.
            GameObject blockParticles = Child(go.transform, "Block particles");
            blockParticles.AddComponent<ParticleSystem>();
            Set(go.GetComponent<ParrySuccess>(), "blockParticles", blockParticles.AddComponent<CustomUpdateParticles>().GetComponent<ParticleSystem>());
            Set(go.GetComponent<ParrySuccess>(), "cameraBlockShakeEvent", Asset<global::Utility.Events.Vector2Event>("Camera block shake event"));
            // Each shake event is its own named asset.
            Set(go.GetComponent<PlayerDeathAction>(), "ranOverDeathShake", Asset<global::Utility.Events.Vector2Event>("Camera ran over shake event"));
            // Blood particles are a child of the player, not a prefab.
            Set(go.GetComponent<PlayerEntityBehaviour>(), "bloodParticles", Child(go.transform, "Blood particles").AddComponent<ParticleSystem>());
            // Adds the visual children (glimmer, slash, body, hair, shadow, indicators) and sets
            // the PlayerFX fields.
            PlayerEffects(go.GetComponent<PlayerFX>());
            // The heavy attack's indicators are plain children of the player.
            var heavyAttack = go.GetComponent<PlayerHeavyAttack>();
            Set(heavyAttack, "chargeParticles", Child(go.transform, "Charge particles").AddComponent<ParticleSystem>());
            Set(heavyAttack, "progressCircle", Child(go.transform, "Progress circle").transform);
            Set(heavyAttack, "targetIndicator", Child(go.transform, "Target indicator"));
            Set(heavyAttack, "rangeIndicator", Child(go.transform, "Range indicator"));

            // Each attack gets an object of its own under the player, with its hit, time state and
            // shape parts.
            LightAttack lightAttack = PlayerAttack<LightAttack>(go, "Light attack");
            // The light attack's animation component shares its object.
            Set(lightAttack, "animationComponent", lightAttack.gameObject.AddComponent<AttackAnimationComponent>());
            Set(lightAttack, "destructibleEnviroLayer", Mask(InteractiveEnvironmentLayer));
            // The combo list is built as a container array with a single entry, the light attack.
            // Containers reads the element type from the field.
            Set(go.GetComponent<LightAttackComboAttack>(), "comboAttacksCtrs", Containers(go.GetComponent<LightAttackComboAttack>(), "comboAttacksCtrs", lightAttack));
            // The heavy hit and the kick keep their references only through their objects; Parts
            // links them later.
            PlayerAttack<PlayerHeavyAttackHit>(go, "Heavy attack");
            PlayerAttack<PlayerKickAttack>(go, "Kick");
            var shoot = PlayerAttack<PlayerShootAttack>(go, "Shoot");
            // The shot meets the ground and strikes enemies and interactive objects.
            Set(shoot, "groundLayer", Mask(GroundLayer));
            Set(shoot, "attackLayer", Mask(EnemiesLayer, InteractiveEnvironmentLayer));

            // Runs after every explicit Set, and fills only fields that are still null. It links
            // each remaining component field to the nearest matching part on the player and fills
            // each empty container's Result.
            Parts(go);
            // The two container arrays are replaced last, after Parts, with one container for each
            // matching component in the whole player hierarchy, inactive ones included.
            var actions = go.GetComponent<CharacterActions>();
            Set(actions, "timedActions", Containers(actions, "timedActions", go.GetComponentsInChildren<ITimedAction>(true)));
            Set(actions, "interruptableActions", Containers(actions, "interruptableActions", go.GetComponentsInChildren<IInterruptableAction>(true)));
            // Returns the Player component; callers reach its object and dependencies from it.
            return player;
        }

        /// <summary>
        /// The scene's physics layers (the project's layer settings are not part of this source):
        /// the levels' ground, the player, the enemies and the interactive environment (what the
        /// player's attacks and shots can strike besides enemies, as explosives and crates).
        /// </summary>
        internal const int GroundLayer = 8, PlayerLayer = 9, EnemiesLayer = 10, InteractiveEnvironmentLayer = 11;

        /// <summary>
        /// Combines the layers with bitwise OR into an int, which converts to a LayerMask. Shift
        /// binds tighter than OR, so Mask(10, 11) is 1024 | 2048 = 3072, and Mask() with no layers
        /// is 0.
        /// </summary>
        internal static LayerMask Mask(params int[] layers) => layers.Aggregate(0, (mask, layer) => mask | 1 << layer);

        /// <summary>
        /// How far the characters' attacks reach for a target: their target detection's radius.
        /// </summary>
        internal const float DetectionReach = 4f;

        /// <summary>
        /// The player's effects: the body and hair the beat flashes tint, the shadow, the direction
        /// and beat indicators on the ground, the spawn, despawn and miss particles, the sword's
        /// glint and the slash.
        /// </summary>
        private void PlayerEffects(PlayerFX fx)
        {
            // All effects are children of the PlayerFX's object.
            Transform player = fx.transform;
            // The glimmer has a star sprite and hilt and tip transforms under it.
            var glimmer = Child(player, "Sword glimmer").AddComponent<SwordGlimmer>();
            Child(glimmer.transform, "Star").AddComponent<SpriteRenderer>();
            Set(glimmer, "bladeHilt", Child(glimmer.transform, "Hilt").transform);
            Set(glimmer, "bladeTip", Child(glimmer.transform, "Tip").transform);
            // The slash child holds a sprite renderer, an animator and its manager, and none of
            // their fields are set here.
            GameObject slash = Child(player, "Slash");
            slash.AddComponent<SpriteRenderer>();
            slash.AddComponent<Animator>();
            slash.AddComponent<SlashFXManager>();
            // The body is a SkinnedMeshRenderer, while hair is a plain object.
            Set(fx, "characterModel", Child(player, "Body").AddComponent<SkinnedMeshRenderer>());
            Set(fx, "hairModel", Child(player, "Hair"));
            Set(fx, "shadowProjector", Child(player, "Shadow").AddComponent<UnityEngine.Rendering.Universal.DecalProjector>());
            // The direction indicator's decal is on a child of its own.
            var direction = Child(player, "Direction indicator").AddComponent<DirectionIndicator>();
            Set(direction, "decal", Child(direction.transform, "Decal").AddComponent<UnityEngine.Rendering.Universal.DecalProjector>());
            Set(fx, "directionIndicator", direction);
            // The beat indicator spawns copies of a decal template kept under the prefab holder.
            var beatIndicator = Child(player, "Beat indicator").AddComponent<PulseDecalsSpawner>();
            Set(beatIndicator, "decalPrefab", Child(prefabs, "Beat decal").AddComponent<UnityEngine.Rendering.Universal.DecalProjector>());
            Set(fx, "beatIndicator", beatIndicator);
            // Despawn and spawn particles are templates under the prefab holder; miss particles
            // are a child of the player.
            Set(fx, "despawnProgressParticlesPrefab", Child(prefabs, "Despawn particles").AddComponent<ParticleSystem>());
            Set(fx, "spawnFinishedParticlesPrefab", Child(prefabs, "Spawn particles").AddComponent<ParticleSystem>());
            Set(fx, "beatMissParticles", Child(player, "Beat miss particles").AddComponent<ParticleSystem>());
        }

        /// <summary>
        /// One of the player's attacks on an object of its own: its hit, time state and shape, and
        /// the (empty) groups of components run through the attack and on its hits.
        /// </summary>
        private static T PlayerAttack<T>(GameObject player, string name) where T : PlayerAttackBase
        {
            // Each attack lives on its own child of the player, named for the attack.
            GameObject go = Child(player.transform, name);
            go.AddComponent<AttackHit>();
            go.AddComponent<ActionTimeState>();
            // The light attack and the heavy attack hit get dash logic with the interactive layer
            // mask; any other attack type, here the kick and the shot, gets a target detection
            // shape.
            if (typeof(T) == typeof(LightAttack) || typeof(T) == typeof(PlayerHeavyAttackHit))
            {
                Set(go.AddComponent<DashAttackLogic>(), "destructibleEnviroLayer", Mask(InteractiveEnvironmentLayer));
            }
            else
            {
                go.AddComponent<TargetDetectionAttackShape>();
            }
            // The attack component is added last, after its hit, time state and shape parts.
            var attack = go.AddComponent<T>();
            // Each group's field is named group + "Transform", for example
            // "attackComponentsTransform", and points at an empty child of the same name.
            foreach (string group in new[] { "attackComponents", "successfulHitComponents", "parriedHitComponents", "commonHitComponents" })
            {
                Set(attack, group + "Transform", Child(go.transform, group).transform);
            }
            // Returned so the caller can set attack-specific fields.
            return attack;
        }

        /// <summary>
        /// An inspector array of interface containers of the field's type, holding the given parts.
        /// </summary>
        private static Array Containers(object owner, string field, params object[] results)
        {
            // The element type comes from the named field's array type on the owner, so the field
            // must be an array.
            Type type = Field(owner, field).FieldType.GetElementType();
            // One slot for each result; with no results the array is empty.
            Array array = Array.CreateInstance(type, results.Length);
            for (int i = 0; i < results.Length; i++)
            {
                // Passing true allows a non-public constructor. Each container's public Result
                // property then receives one result.
                object container = Activator.CreateInstance(type, true);
                type.GetProperty("Result").SetValue(container, results[i]);
                array.SetValue(container, i);
            }
            // The caller stores the array into the same field it was typed from.
            return array;
        }

        /// <summary>
        /// The gameplay logic template: the managers of one play session on one object (with the
        /// posture break's effects), the movement the enemies' director checks paths with, the duel camera, and the prefabs of
        /// the boss fight (with its QTE) and of the grenade.
        /// </summary>
        private GameplayLogic BuildGameplayLogicTemplate(RythmContext rhythmContext, LevelsManager levelsManager)
        {
            // The logic template lives under the prefab holder and is given to the game manager as
            // its gameplay logic prefab.
            GameObject go = Child(prefabs, "Gameplay logic");
            var logic = go.AddComponent<GameplayLogic>();
            // All session managers are added to the one object before wiring, so the GetComponent
            // calls below find them.
            foreach (Type part in new[]
            {
                typeof(GameplayManager), typeof(CombatManager), typeof(TimeWindowManager), typeof(EnemyExternalDependencies), typeof(EnemySpawner),
                typeof(DialogueManager), typeof(Unity.AI.Navigation.NavMeshSurface), typeof(ClashManager), typeof(GameplayMusicDirector),
                typeof(GameplayEventsTracker), typeof(ObjectiveManager), typeof(EnemyAISystems.EnemiesDirector), typeof(FightManager),
                typeof(OrderedBeatEvents), typeof(PostureBreakEffects)
            })
            {
                go.AddComponent(part);
            }
            // The pause stops the game clock of the scene's rhythm context.
            Set(go.GetComponent<GameplayManager>(), "timeContext", rhythmContext.TimeContext);
            // Enemies' dependencies use the same game clock as the gameplay manager.
            Set(go.GetComponent<EnemyExternalDependencies>(), "timeContext", rhythmContext.TimeContext);
            Set(go.GetComponent<TimeWindowManager>(), "gameConfig", gameConfig);
            Set(go.GetComponent<EnemyAISystems.EnemiesDirector>(), "gameConfig", gameConfig);
            // The director gets separate ground and enemy masks, 256 and 1024.
            Set(go.GetComponent<EnemyAISystems.EnemiesDirector>(), "groundLayer", Mask(GroundLayer));
            Set(go.GetComponent<EnemyAISystems.EnemiesDirector>(), "enemiesLayer", Mask(EnemiesLayer));
            Set(go.GetComponent<TimeWindowManager>(), "groundLayer", Mask(GroundLayer));
            // The first mixer group matching "Master" is used for the low pass.
            Set(go.GetComponent<PostureBreakEffects>(), "postureBreakLowPassMixerGroup", mixer.FindMatchingGroups("Master")[0]);
            Set(go.GetComponent<DialogueManager>(), "dialogueTriggerEvent", Asset<DialogueTriggerEvent>("Dialogue trigger event"));
            // The fight manager and the ordered beat events both get the event stored on the
            // levels manager.
            Set(go.GetComponent<FightManager>(), "spawnEnemiesEvent", levelsManager.SpawnEnemiesEvent);
            Set(go.GetComponent<OrderedBeatEvents>(), "arenaSpawnEvent", levelsManager.SpawnEnemiesEvent);
            Set(go.GetComponent<OrderedBeatEvents>(), "levelTransitionEvent", Asset<global::Utility.Events.VoidEvent>("Level transition event"));
            // Obstruction detection is a child with a body, a capsule raised one unit and its own
            // new movement on the ground mask.
            GameObject obstruction = Child(go.transform, "Obstruction detection");
            obstruction.AddComponent<Rigidbody>();
            obstruction.AddComponent<CapsuleCollider>().center = Vector3.up;
            Set(obstruction.AddComponent<MibeNo.MovementSystems.CharacterMovementNew>(), "groundLayer", Mask(GroundLayer));
            // The duel camera has a virtual camera child and a follow target child.
            var duel = Child(go.transform, "Duel camera").AddComponent<DuelCamera>();
            Child(duel.transform, "Virtual camera").AddComponent<Cinemachine.CinemachineVirtualCamera>();
            Set(duel, "vCamFollowTarget", Child(duel.transform, "Follow target").transform);

            // The boss fight template, with its QTE, fight and Volume on one object under the
            // prefab holder.
            var bossFight = Child(prefabs, "Boss fight").AddComponent<BossQTE>();
            bossFight.gameObject.AddComponent<BossFight>();
            bossFight.gameObject.AddComponent<UnityEngine.Rendering.Volume>();
            // Fills the boss object's empty component fields from its own parts before the
            // explicit music group is set. Parts does not touch the music group, which is not a
            // component field.
            Parts(bossFight.gameObject);
            Set(bossFight, "musicGroup", mixer.FindMatchingGroups("Master")[0]);
            // The combat manager's public field takes the BossFight component from the template.
            Set(go.GetComponent<CombatManager>(), "BossFightPrefab", bossFight.GetComponent<BossFight>());
            // The grenade template gets plain parts through Leaves, then an explosion particle
            // template.
            var grenade = Child(prefabs, "Grenade").AddComponent<GrenadeThrowRoutine>();
            Leaves(grenade);
            Set(grenade, "explosionParticlesPrefab", Child(prefabs, "Explosion").AddComponent<ParticleSystem>());
            Set(go.GetComponent<CombatManager>(), "GrenadeThrowRoutinePrefab", grenade);
            // Runs last, so it fills only what the explicit Sets left empty, across the logic
            // object and its obstruction and duel children.
            Parts(go);
            // Returned to BuildGameManager as the gameplay logic prefab.
            return logic;
        }

        /// <summary>
        /// The gameplay UI template: the HUD over the level, the dialogue, toasts and popups, the
        /// input hints, the fade cut, the chapter slide, the music-changed notice, the boss fight's
        /// UI, the pause and death menus. Each direct child becomes a canvas of its own when the UI
        /// wakes.
        /// </summary>
        private GameplayUI BuildGameplayUITemplate(VolumeControl[] volumes, RythmContext rhythmContext)
        {
            // The UI template is a RectTransform child of the prefab holder.
            GameObject go = Child(prefabs, "Gameplay UI", true);
            var ui = go.AddComponent<GameplayUI>();
            // The canvas group, the canvas and the scaler all sit on the template's root. The
            // canvas and scaler are given to the initializer as templates.
            Set(ui, "canvasGroup", go.AddComponent<CanvasGroup>());
            var canvases = go.AddComponent<GameplayCanvasesInitializer>();
            Set(canvases, "canvasTemplate", go.AddComponent<Canvas>());
            Set(canvases, "canvasScalerTemplate", go.AddComponent<CanvasScaler>());
            Set(ui, "gameplayCanvasesInitializer", canvases);
            Set(ui, "objectiveChangedEvent", Asset<global::Utility.Events.StringEvent>("Objective changed event"));

            // Has to come before BuildGameplayUIController, because it sets the UI's lowerUI
            // field, which that method reads back through ui.LowerUI.
            BuildPlayerStatusUI(ui);
            // The keychains list made here is given to the UI controller as well.
            GameplayKeychainsUI keychains = BuildKeychainsUI(ui);
            BuildGameplayUIController(ui, keychains, rhythmContext);
            BuildInputHints(ui);
            BuildBossUI(ui);
            // The fade cut's field named "text" gets a localized text; its other plain fields get
            // plain parts.
            Set(ui, "fadeCutUI", Item<MibeNo.FadeCutUI>(go.transform, "Fade cut", "text"));
            // The music-changed notice's entry animation sits on its own object.
            var musicChanged = Item<MusicChangedUI>(go.transform, "Music changed");
            Set(musicChanged, "entryAnimation", Animated(musicChanged.gameObject));
            Set(ui, "musicChangedUI", musicChanged);
            // The slide between chapters: the ending and the starting chapter's cards over their
            // backgrounds.
            var chapterSlide = Item<ChapterSlideUI>(go.transform, "Chapter slide");
            Set(chapterSlide, "entryAnimation", Animated(chapterSlide.gameObject));
            Set(chapterSlide, "chapterEndContent", Item<ChapterSlideContent>(chapterSlide.transform, "Ending chapter", "chapterNameText"));
            Set(chapterSlide, "chapterStartContent", Item<ChapterSlideContent>(chapterSlide.transform, "Starting chapter", "chapterNameText"));
            Set(ui, "chapterSlideUI", chapterSlide);
            // The tutorial and demo-finished popups each get a separate popup manager with its own
            // dim background.
            Set(ui, "tutorialPopupManager", GameplayPopupManager(go.transform, "Tutorial popups"));
            Set(ui, "demoFinishedPopupManager", GameplayPopupManager(go.transform, "Demo finished popups"));
            // The pause menu and the death menu are children of this UI template, built with the
            // same volumes as the main menu's settings.
            Set(ui, "gameplayMenu", BuildGameplayMenu(go.transform, volumes));
            Set(ui, "deathMenu", BuildDeathMenu(go.transform));
            // The heavy attack's timing slider, spawned over the player while it charges: its
            // outlines and background are lines from the slider's start to its end.
            var timingSlider = Item<TimingSlider>(prefabs, "Timing slider");
            // Each name is both the slider's field and its child, and each line gets two points,
            // both at the origin.
            foreach (string line in new[] { "innerOutline", "outerOutline", "barBackground" })
            {
                var lineRenderer = Child(timingSlider.transform, line, true).AddComponent<UnityEngine.UI.Extensions.UILineRenderer>();
                lineRenderer.Points = new Vector2[2];
                Set(timingSlider, line, lineRenderer);
            }
            // Assigned to the gameplay UI as the timing slider prefab.
            Set(ui, "timingSliderPrefab", timingSlider);
            // The full-screen and warning indicator rects, and the rest of the plain parts.
            Leaves(ui);
            // Returned to BuildGameManager as the gameplay UI prefab.
            return ui;
        }

        /// <summary>
        /// The input hints shown over things in the level, each copied from a template.
        /// </summary>
        private void BuildInputHints(GameplayUI ui)
        {
            // The hints container holds one hidden template hint that copies are made from.
            var hints = Child(ui.transform, "Input hints", true).AddComponent<GameplayInputHints>();
            // The hint's "hintText" field gets a localized text.
            var hint = Item<GameplayInputHint>(hints.transform, "Hint", "hintText");
            Set(hint, "inputIcon", InputIcon(hint.transform));
            Set(hint, "trackGameObject", hint.gameObject.AddComponent<UITrackGameObject>());
            // The inner layout group list is empty, and a HorizontalLayoutGroup on the hint is its
            // main layout.
            Set(hint, "innerLayoutGroups", new LayoutGroup[0]);
            Set(hint, "layoutGroup", hint.gameObject.AddComponent<HorizontalLayoutGroup>());
            Set(hint, "entryAnimation", Animated(hint.gameObject));
            // The container keeps the template hint.
            Set(hints, "hintTemplate", hint);
            Set(ui, "gameplayInputHints", hints);
        }

        /// <summary>
        /// The boss fight's UI: the cinematic bars, the boss's health and stamina bars, and the
        /// memo of the QTE's rhythm.
        /// </summary>
        private void BuildBossUI(GameplayUI ui)
        {
            // Every boss UI element is a direct child of the UI template.
            Transform hud = ui.transform;
            Set(ui, "cinematicBars", Item<CinematicBars>(hud, "Cinematic bars"));
            var status = Item<BossStatusUI>(hud, "Boss status");
            Set(status, "entryAnimation", Animated(status.gameObject));
            // The health and stamina bars are built alike, each pooling an Image segment of its
            // own.
            foreach (string bar in new[] { "healthBar", "staminaBar" })
            {
                var statusBar = Item<BossStatusBar>(status.transform, bar);
                // The segment template is a child of the bar it belongs to.
                Set(statusBar, "segmentsPool", Pool(Child(statusBar.transform, "Segment", true).AddComponent<Image>()));
                Set(status, bar, statusBar);
            }
            Set(ui, "bossStatusUI", status);
            var memo = Item<BossQteRhythmMemoUI>(hud, "Boss QTE memo");
            // The memo's slot template holds an icon image with an outline, and the slot's
            // RectTransform is the pool's template.
            GameObject slot = Child(memo.transform, "Icon slot", true);
            Child(slot.transform, "Icon", true).AddComponent<Image>().gameObject.AddComponent<Outline>();
            Set(memo, "rhythmIconSlotsPool", Pool((RectTransform)slot.transform));
            Set(memo, "entryAnimation", Animated(memo.gameObject));
            // The inputs count child gets an animation of its own.
            Set(memo, "inputsCountEntryAnimation", Animated(Child(memo.transform, "Inputs count", true)));
            // Assigned to the UI once the memo is complete.
            Set(memo, "inputIcon", InputIcon(memo.transform));
            Set(ui, "bossQteRhythmMemoUI", memo);
        }

        /// <summary>
        /// The player's status on the HUD: health, the three powers, the lower panel with the flow
        /// meter and the beats coming in, the miss timing and the damage overlay.
        /// </summary>
        private void BuildPlayerStatusUI(GameplayUI ui)
        {
            // Every status element is a direct child of the UI template, except the flow meter and
            // the beats, which sit in the lower panel.
            Transform hud = ui.transform;
            var health = Item<PlayerHealthUI>(hud, "Player health");
            // The health segment pool takes the Image's RectTransform.
            Set(health, "segmentsPool", Pool(Child(health.transform, "Segment", true).AddComponent<Image>().rectTransform));
            Set(ui, "playerHealthUI", health);
            // Builds one power UI per power, with a field named power + "PowerUI", for example
            // "kickPowerUI".
            foreach (string power in new[] { "kick", "shoot", "throw" })
            {
                var powerUI = Item<PowerUI>(hud, power + " power");
                Set(powerUI, "inputIcon", InputIcon(powerUI.transform));
                Set(ui, power + "PowerUI", powerUI);
            }

            // The lower panel holds the flow meter and the beats visualiser, and the LowerUI
            // component is added to it after both exist.
            GameObject lower = Child(hud, "Lower UI", true);
            var flow = Item<FlowUI>(lower.transform, "Flow");
            flow.gameObject.AddComponent<LayoutElement>();
            Set(flow, "entryAnimation", Animated(flow.gameObject));
            // The flow amount bar pools Bar segments.
            var flowBar = Item<SegmentedBar>(flow.transform, "Amount bar");
            var flowSegment = Item<Bar>(flowBar.transform, "Segment");
            // Switching each segment's fill image to a filled image relies on Leaves having given
            // the Bar a FillImage when Item made it.
            flowSegment.FillImage.type = Image.Type.Filled;
            Set(flowBar, "segmentsPool", Pool(flowSegment));
            Set(flow, "amountBar", flowBar);
            // The no-flow particles are a template under the prefab holder.
            Set(flow, "noFlowParticlesPrefab", Child(prefabs, "No flow particles").AddComponent<ParticleSystem>());
            // Beat and latency symbols are Image children whose RectTransforms serve as templates.
            var beats = Child(lower.transform, "Beats", true).AddComponent<BarBeatVisualiser>();
            Set(beats, "beatSymbolPrefab", Child(beats.transform, "Beat symbol", true).AddComponent<Image>().rectTransform);
            Set(beats, "latencySymbolPrefab", Child(beats.transform, "Latency symbol", true).AddComponent<Image>().rectTransform);
            // Added after its parts, and Leaves runs on it only after the explicit Sets.
            var lowerUI = lower.AddComponent<LowerUI>();
            Set(lowerUI, "entryAnimation", Animated(lower));
            Set(lowerUI, "barBeatVisualiser", beats);
            Set(lowerUI, "flowUI", flow);
            Leaves(lowerUI);
            // The UI also keeps direct links to the flow meter and the beats, alongside the lower
            // panel.
            Set(ui, "flowUI", flow);
            Set(ui, "barBeatVisualiser", beats);
            Set(ui, "lowerUI", lowerUI);

            // The miss info tracks a game object through its own UITrackGameObject.
            var missInfo = Item<MissInfoUI>(hud, "Miss info");
            Set(missInfo, "uiGameobjectTracker", missInfo.gameObject.AddComponent<UITrackGameObject>());
            Set(ui, "missInfoUI", missInfo);
            // The damage overlay flips through UIFlippable and uses its own camera shake event
            // asset.
            var damage = Item<DamageOverlay>(hud, "Damage overlay");
            Set(damage, "flippable", damage.gameObject.AddComponent<UnityEngine.UI.Extensions.UIFlippable>());
            Set(damage, "cameraShakeEvent", Asset<global::Utility.Events.Vector2Event>("Camera shake event"));
            Set(ui, "damageOverlay", damage);
        }

        /// <summary>
        /// The keychains worn in the level, the notice of a keychain unlocked and the level's
        /// challenge prompts.
        /// </summary>
        private GameplayKeychainsUI BuildKeychainsUI(GameplayUI ui)
        {
            // All keychain and challenge elements are direct children of the UI template.
            Transform hud = ui.transform;
            // KeychainsList is shared with the pause screen, which builds a second list of its
            // own.
            GameplayKeychainsUI keychains = KeychainsList(hud);
            Set(ui, "keychainsUI", keychains);
            // Its "keychainName" field gets a localized text.
            var unlocked = Item<GameplayKeychainUnlockUI>(hud, "Keychain unlocked", "keychainName");
            Set(unlocked, "entryAnimation", Animated(unlocked.gameObject));
            Set(ui, "keychainUnlockUI", unlocked);
            var challengeAvailable = Item<GameplayChallengeAvailableUI>(hud, "Challenge available", "challengeTextGui");
            Set(challengeAvailable, "entryAnimation", Animated(challengeAvailable.gameObject));
            // The challenge prompt has a keychain icon of its own.
            Set(challengeAvailable, "keychainIcon", Item<LevelItemKeychainIcon>(challengeAvailable.transform, "Keychain icon"));
            Set(ui, "challengeUnlockUI", challengeAvailable);
            var challengeFailed = Item<GameplayChallengeFailedUI>(hud, "Challenge failed", "descriptionTextGui");
            Set(challengeFailed, "entryAnimation", Animated(challengeFailed.gameObject));
            // The failed-challenge text runs through a text input actions processor.
            Set(challengeFailed, "textInputActionsProcessor", challengeFailed.gameObject.AddComponent<TextInputActionsProcessor>());
            Set(ui, "challengeFailedUI", challengeFailed);
            // Returned so BuildGameplayUITemplate can give the list to the UI controller.
            return keychains;
        }

        /// <summary>
        /// The keychains worn, each with its name and description.
        /// </summary>
        private GameplayKeychainsUI KeychainsList(Transform parent)
        {
            // Each item in the list has a localized name and description.
            var keychains = Item<GameplayKeychainsUI>(parent, "Keychains");
            Set(keychains, "keychainItemsPool", Pool(Item<GameplayUIKeychainItem>(keychains.transform, "Keychain", "keychainName", "keychainDescription")));
            // The list's entry animation sits on its own object.
            Set(keychains, "entryAnimation", Animated(keychains.gameObject));
            // Called once for the HUD and once for the pause screen, so each gets its own list.
            return keychains;
        }

        /// <summary>
        /// The dialogue and the controller that shows the status display (lower panel, combo
        /// streak, edge pulse) or the dialogue in its place.
        /// </summary>
        private void BuildGameplayUIController(GameplayUI ui, GameplayKeychainsUI keychains, RythmContext rhythmContext)
        {
            // The controller sits on the UI root and links the dialogue, lower panel, keychains,
            // streak, edge pulse and toasts.
            Transform hud = ui.transform;
            DialogueUI dialogue = BuildDialogueUI(hud, rhythmContext);
            Set(ui, "dialogueUI", dialogue);
            var controller = ui.gameObject.AddComponent<GameplayUIController>();
            Set(controller, "dialogueUI", dialogue);
            // Reads the lower panel that BuildPlayerStatusUI stored, which is why that method runs
            // first.
            Set(controller, "lowerUI", ui.LowerUI);
            Set(controller, "keychainsUI", keychains);
            // The controller is given the shared mixer.
            Set(controller, "musicMixer", mixer);
            var streak = Item<StreakUI>(hud, "Streak");
            Set(streak, "entryAnimation", Animated(streak.gameObject));
            // The streak's "text" field was filled by Leaves when Item made the streak. Its object
            // then gets a fade animation, which only works because Item ran first.
            Set(streak, "fadeAnimation", Animated(((TextMeshProUGUI)Get(streak, "text")).gameObject));
            Set(controller, "streakUI", streak);
            var edgePulse = Child(hud, "Edge pulse", true).AddComponent<EdgePulse>();
            Set(edgePulse, "entryAnimation", Animated(edgePulse.gameObject));
            foreach (string corners in new[] { "ltrbCorners", "lbrtCorners" })
            {
                // Each corner field gets two Images, named with suffixes 1 and 2.
                Set(edgePulse, corners, new[] { Child(edgePulse.transform, corners + " 1", true).AddComponent<Image>(), Child(edgePulse.transform, corners + " 2", true).AddComponent<Image>() });
            }
            Set(controller, "edgePulse", edgePulse);
            // The objectives' and tutorials' toasts, each a copy of a hidden template.
            var toasts = Child(hud, "Toasts", true).AddComponent<ToastController>();
            var toast = Item<Toast>(toasts.transform, "Toast");
            Set(toast, "entryAnimation", Animated(toast.gameObject));
            Set(toast, "textInputActionsProcessor", toast.gameObject.AddComponent<TextInputActionsProcessor>());
            Set(toasts, "toastTemplate", toast);
            Set(controller, "toastController", toasts);
            // The UI and the controller hold the same toast controller.
            Set(ui, "toastController", toasts);
            // Assigned last, once the controller is wired.
            Set(ui, "gameplayUIController", controller);
        }

        /// <summary>
        /// The dialogue: the speakers' avatars and the speech bubble, which voices each line with
        /// gibberish sounds (a silent clip) on the game's clock.
        /// </summary>
        private DialogueUI BuildDialogueUI(Transform hud, RythmContext rhythmContext)
        {
            // The dialogue is a child of the HUD with an avatar controller and a speech bubble.
            GameObject go = Child(hud, "Dialogue", true);
            var dialogue = go.AddComponent<DialogueUI>();
            var avatars = Item<DialogueAvatarController>(go.transform, "Avatars");
            // The avatar template is a child of the avatar controller.
            Set(avatars, "avatarTemplate", Item<DialogueAvatarUI>(avatars.transform, "Avatar"));
            Set(dialogue, "avatarUI", avatars);
            var bubble = Item<SpeechBubbleUI>(go.transform, "Speech bubble");
            Set(bubble, "entryAnimation", Animated(bubble.gameObject));
            // The next-line and skip hints each get their own input icon.
            Set(bubble, "nextLineHintIcon", InputIcon(bubble.transform));
            Set(bubble, "skipHintIcon", InputIcon(bubble.transform));
            var gibberish = bubble.gameObject.AddComponent<DialogueGiberrishPlayer>();
            Set(gibberish, "timeContext", rhythmContext.TimeContext);
            // One mono clip of 4410 samples at 44100 Hz, a tenth of a second long.
            Set(gibberish, "gibberishSounds", new[] { AudioClip.Create("Gibberish", 4410, 1, 44100, false) });
            Set(bubble, "gibberishPlayer", gibberish);
            Set(dialogue, "speechBubble", bubble);
            // Fills the dialogue's remaining plain fields once the avatars and bubble are set.
            Leaves(dialogue);
            return dialogue;
        }

        /// <summary>
        /// Makes a popup manager with a dim background animation and a graphic raycaster on its
        /// object. It is used for the tutorial, demo-finished, pause and death popups.
        /// </summary>
        private PopupManager GameplayPopupManager(Transform hud, string name)
        {
            // Each call creates a new manager under the given parent.
            var popupManager = Child(hud, name, true).AddComponent<PopupManager>();
            Set(popupManager, "background", Animated(Child(popupManager.transform, "Dim", true)));
            Set(popupManager, "graphicRaycaster", popupManager.gameObject.AddComponent<GraphicRaycaster>());
            return popupManager;
        }

        /// <summary>
        /// The pause menu: the pause screen (with the keychains worn and the level's challenge) over
        /// the settings, calibration and keychains screens the main menu has too.
        /// </summary>
        private GameplayMenu BuildGameplayMenu(Transform hud, VolumeControl[] volumes)
        {
            // The pause menu holds the pause screen, settings, two calibration screens, keychains
            // selection and a popup manager.
            GameObject go = Child(hud, "Gameplay menu", true);
            var menu = go.AddComponent<GameplayMenu>();
            Set(menu, "backgroundAnimation", Animated(Child(go.transform, "Background", true)));
            Set(menu, "opaqueBackgroundAnimation", Animated(Child(go.transform, "Opaque background", true)));
            // Made before the screens, then moved to the end of the child list below.
            var popupManager = GameplayPopupManager(go.transform, "Popups");

            GameObject pause = Child(go.transform, "Pause screen", true);
            var pauseScreen = pause.AddComponent<PauseScreen>();
            Set(pauseScreen, "entryAnimation", Animated(pause));
            GameObject buttons = Child(pause.transform, "Buttons", true);
            Set(pauseScreen, "buttonsController", buttons.AddComponent<FloatingButtonsController>());
            Set(pauseScreen, "navigation", buttons.AddComponent<FloatingButtonsNavigation>());
            // Each button sits in a slot of its own, and the screen's field is name + "Btn", for
            // example "exitToMenuBtn".
            foreach (string name in new[] { "continue", "restartArena", "restartLevelToCheckpoint", "changeKeychains", "settings", "exitToMenu", "exitToDesktop" })
            {
                GameObject slot = Child(buttons.transform, name + " slot", true);
                Set(pauseScreen, name + "Btn", Button(slot.transform, name));
            }
            // The restart-level slot field is given the "restartArena" slot. Each Find expects its
            // slot name from the loop above.
            Set(pauseScreen, "restartLevelBtnSlot", buttons.transform.Find("restartArena slot").gameObject);
            Set(pauseScreen, "restartLevelToCheckpointBtnSlot", buttons.transform.Find("restartLevelToCheckpoint slot").gameObject);
            Set(pauseScreen, "changeKeychainsBtnSlot", buttons.transform.Find("changeKeychains slot").gameObject);
            Set(pauseScreen, "popupManager", popupManager);
            // The pause screen uses the shared common popups creator.
            Set(pauseScreen, "commonPopupsCreator", commonPopupsCreator);
            // A second keychains list, separate from the HUD's.
            Set(pauseScreen, "gameplayKeychainsUI", KeychainsList(pause.transform));
            // The challenge panel's "conditionText" is localized, and it has a keychain icon.
            var challenge = Item<PauseScreenChallengeUI>(pause.transform, "Challenge", "conditionText");
            Set(challenge, "keychainIcon", Item<LevelItemKeychainIcon>(challenge.transform, "Keychain icon"));
            Set(pauseScreen, "challengeUI", challenge);
            Set(menu, "pauseScreen", pauseScreen);

            // The pause menu's settings and calibration screens are separate instances from the
            // main menu's.
            Set(menu, "settingsScreen", BuildSettingsScreen(go.transform, volumes));
            Set(menu, "simpleCalibrationScreen", BuildCalibrationScreen(go.transform));
            Set(menu, "calibrationScreen", BuildStepsCalibrationScreen(go.transform));
            Set(menu, "keychainsSelectScreen", BuildKeychainsSelectScreen(go.transform, popupManager));
            // Moving the popup manager to the last child makes it draw above the screens built
            // after it.
            popupManager.transform.SetAsLastSibling();
            return menu;
        }

        /// <summary>
        /// The calibration in steps (video delay, audio delay, result) that runs in the calibration
        /// room.
        /// </summary>
        private CalibrationScreen BuildStepsCalibrationScreen(Transform parent)
        {
            // The stepped calibration shares one hints panel across the screen and its steps.
            GameObject go = Child(parent, "Calibration screen", true);
            var screen = go.AddComponent<CalibrationScreen>();
            Set(screen, "entryAnimation", Animated(go));
            HintsPanelController hints = Hints(go.transform);
            Set(screen, "hintsPanelController", hints);
            Set(screen, "nextBtn", Button(go.transform, "Next"));

            // The video step's title and instruction texts are localized.
            var video = Item<global::UI.CalibrationScreen.VideoInputCalibrationStep>(go.transform, "Video step", "titleText", "instructionText");
            Set(video, "flashingCircle", Item<MibeNo.FlashingCircle>(video.transform, "Flashing circle"));
            Set(video, "hintsPanelController", hints);
            Set(video, "textInputActionsProcessor", video.gameObject.AddComponent<TextInputActionsProcessor>());
            Set(screen, "videoInputCalibrationStep", video);
            // The audio step plays its own calibration song asset.
            var audio = Item<global::UI.CalibrationScreen.AudioInputCalibrationStep>(go.transform, "Audio step", "titleText", "instructionText");
            Set(audio, "hintsPanelController", hints);
            Set(audio, "textInputActionsProcessor", audio.gameObject.AddComponent<TextInputActionsProcessor>());
            Set(audio, "calibrationSong", Asset<Song>("Calibration song"));
            Set(screen, "audioInputCalibrationStep", audio);
            // The result step has discard and accept buttons.
            var result = Item<global::UI.CalibrationScreen.CalibrationResultStep>(go.transform, "Result step", "resultText");
            Set(result, "discardBtn", Button(result.transform, "Discard"));
            Set(result, "acceptBtn", Button(result.transform, "Accept"));
            Set(screen, "calibrationResultStep", result);
            // Assigned to the pause menu as its calibration screen.
            return screen;
        }

        private DeathMenu BuildDeathMenu(Transform hud)
        {
            // The death menu holds the death screen and a keychains select screen with its own
            // popup manager.
            GameObject go = Child(hud, "Death menu", true);
            var menu = go.AddComponent<DeathMenu>();
            Set(menu, "backgroundAnim", Animated(Child(go.transform, "Background", true)));
            GameObject death = Child(go.transform, "Death screen", true);
            var deathScreen = death.AddComponent<DeathScreen>();
            Set(deathScreen, "entryAnimation", Animated(death));
            GameObject buttons = Child(death.transform, "Buttons", true);
            Set(deathScreen, "buttonsController", buttons.AddComponent<FloatingButtonsController>());
            Set(deathScreen, "buttonsNavigation", buttons.AddComponent<FloatingButtonsNavigation>());
            // Each button sits in a slot of its own, and the screen field is name + "Btn".
            foreach (string name in new[] { "restart", "changeKeychains", "skip", "exitToMenu", "exitToDesktop" })
            {
                GameObject slot = Child(buttons.transform, name + " slot", true);
                Set(deathScreen, name + "Btn", Button(slot.transform, name));
            }
            // Slot fields are found by name among the slots made above.
            Set(deathScreen, "changeKeychainsBtnSlot", buttons.transform.Find("changeKeychains slot").gameObject);
            Set(deathScreen, "skipBtnSlot", buttons.transform.Find("skip slot").gameObject);
            // The tip panel has its own entry animation and a localized text.
            GameObject tip = Child(death.transform, "Tip", true);
            Set(deathScreen, "tip", tip);
            Set(deathScreen, "tipEntryAnimation", Animated(tip));
            Set(deathScreen, "tipText", LocalizedText(tip.transform, "Text"));
            // The death message field gets a localized text; the rest get plain parts.
            Leaves(deathScreen, "deathMessageText");
            Set(menu, "deathScreen", deathScreen);
            // The death menu's keychains screen gets a fresh popup manager, separate from the
            // pause menu's.
            Set(menu, "keychainsSelectScreen", BuildKeychainsSelectScreen(go.transform, GameplayPopupManager(go.transform, "Popups")));
            return menu;
        }

        // ---- main menu ----

        private MainMenu BuildMainMenu(RythmContext rhythmContext, LatencySettings latencySettings, VolumeControl[] volumes)
        {
            // The main menu is a canvas root of its own, holding every menu screen.
            GameObject canvas = Canvas("Main menu canvas");
            Transform ui = canvas.transform;
            var menu = canvas.AddComponent<MainMenu>();

            // The background holds the sun rays image.
            GameObject background = Child(ui, "Background", true);
            Child(background.transform, "Sun rays", true).AddComponent<Image>();
            // One popup manager is shared by the title, level select, difficulty and keychains
            // screens.
            var popupManager = Child(ui, "Popups", true).AddComponent<PopupManager>();
            Set(popupManager, "background", Animated(Child(popupManager.transform, "Dim", true)));
            Set(popupManager, "graphicRaycaster", popupManager.gameObject.AddComponent<GraphicRaycaster>());

            // Each screen is built under the canvas in this order, and the popup manager is moved
            // to the end afterwards.
            Set(menu, "titleScreen", BuildTitleScreen(ui, popupManager));
            Set(menu, "profileSelectScreen", BuildProfileSelectScreen(ui));
            // The main menu's own settings screen, built from the same volume controls as the
            // pause menu's.
            Set(menu, "settingsScreen", BuildSettingsScreen(ui, volumes));
            Set(menu, "chapterSelectScreen", BuildChapterSelectScreen(ui));
            Set(menu, "levelSelectScreen", BuildLevelSelectScreen(ui, popupManager));
            Set(menu, "creditsScreen", BuildCreditsScreen(ui));
            Set(menu, "difficultySelectScreen", BuildDifficultySelectScreen(ui, popupManager));
            Set(menu, "keychainsSelectScreen", BuildKeychainsSelectScreen(ui, popupManager));
            Set(menu, "simpleCalibrationScreen", BuildCalibrationScreen(ui));
            Set(menu, "backgroundAnim", Animated(background));
            // The menu takes the user's latency settings and the gameplay rhythm context.
            Set(menu, "userLatencySettings", latencySettings);
            Set(menu, "rhythmContext", rhythmContext);
            Set(menu, "background", background);
            Set(menu, "commonPopupsCreator", commonPopupsCreator);
            Set(menu, "popupManager", popupManager);
            // Popups draw over the screens.
            popupManager.transform.SetAsLastSibling();
            // BuildGameManager stores this in mainMenu as well.
            return menu;
        }

        /// <summary>
        /// The title screen with its buttons, audio visualiser and popups.
        /// </summary>
        private TitleScreen BuildTitleScreen(Transform ui, PopupManager popupManager)
        {
            // A UI child of the main menu canvas.
            GameObject go = Child(ui, "Title screen", true);
            var screen = go.AddComponent<TitleScreen>();
            Set(screen, "entryAnimation", Animated(go));

            GameObject buttons = Child(go.transform, "Buttons", true);
            // The buttons controller and navigation share the Buttons object.
            Set(screen, "buttonsController", buttons.AddComponent<MenuButtonsController>());
            Set(screen, "menuNavigation", buttons.AddComponent<MenuNavigation>());
            // Slotted buttons are shown or hidden with their slot, depending on the profile.
            foreach (string name in new[] { "continue", "newGame", "levelSelect", "play", "startDemo", "changeProfile", "settings", "credits", "exit" })
            {
                GameObject slot = Child(buttons.transform, name + " slot", true);
                Set(screen, name + "Btn", MenuButton(slot.transform, name));
                // Only these four buttons also get a slot field, named name + "BtnSlot".
                if (name == "continue" || name == "newGame" || name == "levelSelect" || name == "startDemo")
                {
                    Set(screen, name + "BtnSlot", slot);
                }
            }

            // The audio visualiser pools column RectTransforms.
            GameObject visualiser = Child(go.transform, "Audio visualiser", true);
            var audioVisualiser = visualiser.AddComponent<MenuAudioVisualiser>();
            Set(audioVisualiser, "audioColumnsPool", Pool((RectTransform)Child(visualiser.transform, "Column", true).transform));
            // The perspective material uses the shader found under "UI/Default".
            Set(audioVisualiser, "perspectiveMaterial", new Material(Shader.Find("UI/Default")));
            // Fills the visualiser's remaining plain fields.
            Leaves(audioVisualiser);
            Set(screen, "menuAudioVisualiser", audioVisualiser);

            Set(screen, "popupManager", popupManager);
            Set(screen, "commonPopupsCreator", commonPopupsCreator);
            // Runs after every explicit Set, so only fields that are still empty are filled.
            Leaves(screen);
            return screen;
        }

        /// <summary>
        /// Builds a settings screen with audio, display, accessibility and controls pages. Each
        /// page's tab is linked to its content.
        /// </summary>
        private SettingsScreen BuildSettingsScreen(Transform ui, VolumeControl[] volumes)
        {
            GameObject go = Child(ui, "Settings screen", true);
            var screen = go.AddComponent<SettingsScreen>();
            Set(screen, "entryAnimation", Animated(go));
            // One highlight controller serves every setting on this screen.
            var highlight = Child(go.transform, "Highlight controller", true).AddComponent<SettingsHighlightController>();
            Leaves(highlight);

            // Tabs and contents are separate children, and each page adds a tab under Tabs and a
            // content under Contents.
            GameObject tabs = Child(go.transform, "Tabs", true);
            Set(screen, "tabButtonsController", tabs.AddComponent<SettingsTabButtonsController>());
            GameObject contents = Child(go.transform, "Contents", true);
            var contentController = contents.AddComponent<SettingsContentController>();
            // The content controller's title is a localized text on the screen, not on Contents.
            Set(contentController, "title", LocalizedText(go.transform, "Title"));
            Set(screen, "contentController", contentController);

            // Each page gets SettingsContent and SettingsNavigation. Dropdown later reads that
            // navigation from the page.
            Transform Page(string name)
            {
                GameObject page = Child(contents.transform, name, true);
                var content = page.AddComponent<SettingsContent>();
                Set(content, "settingsNavigation", page.AddComponent<SettingsNavigation>());
                GameObject tab = Child(tabs.transform, name + " tab", true);
                var tabButton = tab.AddComponent<SettingsTabButton>();
                Set(tabButton, "content", content);
                Set(tabButton, "pointerEvents", tab.AddComponent<PointerEvents>());
                Set(tabButton, "background", tab.AddComponent<Image>());
                Leaves(tabButton);
                return page.transform;
            }

            // Each volume row pairs volumes[i] with volumeNames[i], so both arrays must have four
            // entries in the same order.
            Transform audio = Page("Audio");
            string[] volumeNames = { "master", "music", "soundEffects", "metronome" };
            for (int i = 0; i < volumes.Length; i++)
            {
                GameObject item = Child(audio, volumeNames[i] + " volume", true);
                var volume = item.AddComponent<VolumeSetting>();
                SliderSetting slider = Slider(item.transform, "Slider", highlight);
                // The audio slider shares the slider setting's object and drives the volume
                // control.
                var audioSlider = slider.gameObject.AddComponent<AudioSlider>();
                Set(audioSlider, "volumeSetting", volumes[i]);
                Set(volume, "sliderSetting", slider);
                Set(volume, "audioSlider", audioSlider);
                // The screen field is, for example, "masterVolumeSetting".
                Set(screen, volumeNames[i] + "VolumeSetting", volume);
            }

            Transform display = Page("Display");
            // Each dropdown is given the screen it belongs to.
            Set(screen, "languageSetting", Dropdown<LocaleDropdownSetting>(display, "Language", highlight, screen));
            Set(screen, "resolutionSetting", Dropdown<ResolutionDropdownSetting>(display, "Resolution", highlight, screen));
            Set(screen, "fullScreenModeSetting", Dropdown<FullScreenModeDropdownSetting>(display, "Full screen mode", highlight, screen));
            Set(screen, "vSyncSetting", Toggle(display, "VSync", highlight));
            Set(screen, "limitFramerateSetting", Toggle(display, "Limit framerate", highlight));
            // The max framerate input carries its field, canvas group and pointer events on one
            // object.
            GameObject framerate = Child(display, "Max framerate", true);
            var framerateSetting = framerate.AddComponent<IntInputFieldSetting>();
            Set(framerateSetting, "inputField", framerate.AddComponent<TMP_InputField>());
            Set(framerateSetting, "canvasGroup", framerate.AddComponent<CanvasGroup>());
            Set(framerateSetting, "pointerEvents", framerate.AddComponent<PointerEvents>());
            Set(framerateSetting, "settingsHighlightController", highlight);
            Set(screen, "maxFramerateSetting", framerateSetting);
            // The scale and shake sliders share the screen's highlight controller.
            Set(screen, "uiScaleSetting", Slider(display, "UI scale", highlight));
            Set(screen, "screenshakeIntensitySetting", Slider(display, "Screenshake intensity", highlight));

            Transform accessibility = Page("Accessibility");
            Set(screen, "useMetronomeSetting", Toggle(accessibility, "Use metronome", highlight));
            Set(screen, "flashingIntensitySetting", Slider(accessibility, "Flashing intensity", highlight));
            Set(screen, "enablePlayerFlashingSetting", Toggle(accessibility, "Enable player flashing", highlight));

            // The controls: a row for each of the player's actions but the move stick and keys,
            // which rebinds it to the next key pressed, or, while Steam runs with a gamepad, the
            // button to Steam's controller setup.
            Transform controls = Page("Controls");
            // The controls page gets an extra content component on top of the page's own.
            var controlsContent = controls.gameObject.AddComponent<ControlsSettingsContent>();
            GameObject mappings = Child(controls, "Mappings", true);
            var inputMaster = new InputMaster();
            // Makes one row for each action whose string form starts with "Player/", skipping the
            // player map's Move action.
            foreach (InputAction action in inputMaster.Where(x => x.ToString().StartsWith("Player/") && x != inputMaster.Player.Move))
            {
                var row = Child(mappings.transform, action.name, true).AddComponent<RebindActionUI>();
                // The label's localization key is the action's name.
                LocalizedText(row.transform, "Label").GetComponent<LocalizeStringEvent>().StringReference = new UnityEngine.Localization.LocalizedString("Controls", action.name);
                // The row stores the action's full string form as its action name.
                Set(row, "actionName", action.ToString());
                Set(row, "button", Button(row.transform, "Binding"));
                Leaves(row);
            }
            // The controls page also has a button section beside the mappings.
            GameObject steam = Child(controls, "Steam input", true);
            var steamInput = steam.AddComponent<SteamInputHelper>();
            Set(steamInput, "button", Button(steam.transform, "Steam input"));
            Set(steamInput, "settingsContent", controls.GetComponent<SettingsContent>());
            Leaves(steamInput);
            // The controls content reuses the SettingsContent and SettingsNavigation that Page
            // added.
            Set(controlsContent, "settingsContent", controls.GetComponent<SettingsContent>());
            Set(controlsContent, "steamInputBtnSection", steam);
            Set(controlsContent, "mappingsContent", mappings);
            Set(controlsContent, "navigation", controls.GetComponent<SettingsNavigation>());

            // Hints and the four buttons are made directly under the screen.
            Set(screen, "hintsPanelController", Hints(go.transform));
            foreach (string name in new[] { "back", "apply", "restoreDefaults", "calibrate" })
            {
                Set(screen, name + "Btn", Button(go.transform, name));
            }
            // Returned to both the main menu and the pause menu, which each build their own.
            return screen;
        }

        /// <summary>
        /// The credits screen, with a back button and a scroll view of credits and playtest thanks.
        /// </summary>
        private CreditsScreen BuildCreditsScreen(Transform ui)
        {
            GameObject go = Child(ui, "Credits screen", true);
            var screen = go.AddComponent<CreditsScreen>();
            Set(screen, "entryAnimation", Animated(go));
            GameObject buttons = Child(go.transform, "Buttons", true);
            Set(screen, "buttonsController", buttons.AddComponent<MenuButtonsController>());
            Set(screen, "menuNavigation", buttons.AddComponent<MenuNavigation>());
            Set(screen, "backBtn", MenuButton(buttons.transform, "Back"));

            GameObject scrollView = Child(go.transform, "Scroll view", true);
            var scrollRect = scrollView.AddComponent<ScrollRect>();
            GameObject content = Child(scrollView.transform, "Content", true);
            // The scroll view's content is the Content RectTransform.
            scrollRect.content = (RectTransform)content.transform;
            Set(screen, "scrollRect", scrollRect);
            Set(screen, "scrollViewEntryAnimation", Animated(scrollView));
            Set(screen, "creditsContent", Child(content.transform, "Credits", true));
            Set(screen, "playtestThanksContent", Child(content.transform, "Playtest thanks", true));
            // Only the content object scrolls on its own.
            Set(screen, "autoScrollElements", new[] { content });
            return screen;
        }

        /// <summary>
        /// The chapter select screen pools chapter items in a square layout.
        /// </summary>
        private ChapterSelectScreen BuildChapterSelectScreen(Transform ui)
        {
            GameObject go = Child(ui, "Chapter select screen", true);
            var screen = go.AddComponent<ChapterSelectScreen>();
            Set(screen, "backgroundAnimation", Animated(Child(go.transform, "Background", true)));
            GameObject window = Child(go.transform, "Window", true);
            // The window's slide animation targets the window's own transform.
            var slide = window.AddComponent<SlideThroughAnimation>();
            Set(slide, "rectTransform", window.transform);
            Set(screen, "windowAnimation", slide);
            GameObject layout = Child(window.transform, "Chapters", true);
            Set(screen, "chaptersLayout", layout.AddComponent<SquareSelectionLayout>());
            // The chapter item's "nameText" is localized.
            Set(screen, "chapterItemsPool", Pool(Item<ChapterItem>(layout.transform, "Chapter item", "nameText")));
            // Each button's field is name + "Btn".
            foreach (string name in new[] { "back", "play", "leftArrow", "rightArrow" })
            {
                Set(screen, name + "Btn", Button(window.transform, name));
            }
            return screen;
        }

        /// <summary>
        /// The levels of a chapter, with the selected level's challenge, the song picked for the
        /// levels and the music selection (custom songs) it opens.
        /// </summary>
        private LevelSelectScreen BuildLevelSelectScreen(Transform ui, PopupManager popupManager)
        {
            // The level select screen pools level items and opens the music selection.
            GameObject go = Child(ui, "Level select screen", true);
            var screen = go.AddComponent<LevelSelectScreen>();
            Set(screen, "bgAnimation", Animated(Child(go.transform, "Background", true)));
            GameObject window = Child(go.transform, "Window", true);
            Set(screen, "windowAnimation", Animated(window));
            GameObject layout = Child(window.transform, "Levels", true);
            Set(screen, "levelsLayout", layout.AddComponent<SquareSelectionLayout>());
            // LevelItem adds a keychain icon to each item.
            Set(screen, "levelItemsPool", Pool(LevelItem(layout.transform)));
            foreach (string name in new[] { "back", "play", "leftArrow", "rightArrow", "customMusic" })
            {
                Set(screen, name + "Btn", Button(window.transform, name));
            }
            Set(screen, "title", LocalizedText(window.transform, "Title"));
            // The challenge panel's description and label are localized.
            Set(screen, "challengeUI", Item<ChallengeUI>(window.transform, "Challenge", "challengeDescription", "label"));
            var selectedSong = Item<SelectedSongUI>(window.transform, "Selected song", "songName");
            Set(selectedSong, "changeSongBtn", Button(selectedSong.transform, "Change song"));
            Set(screen, "selectedSongUI", selectedSong);
            // The music selection is a child of the level select screen; BuildGameManager finds
            // its songs list from here.
            Set(screen, "musicSelectionUI", BuildMusicSelectionUI(go.transform, popupManager));
            return screen;
        }

        /// <summary>
        /// The music selection: the list of songs (the default, built-in ones, the player's own and
        /// an entry to add one from a file), and the configuration and trimming screens of a
        /// player's song. The older configuration popup, which nothing opens, is kept switched off.
        /// </summary>
        private MusicSelectionUI BuildMusicSelectionUI(Transform parent, PopupManager popupManager)
        {
            // The music selection has its own audio source and the song list, configuration and
            // trimming screens.
            GameObject go = Child(parent, "Music selection", true);
            var music = go.AddComponent<MusicSelectionUI>();
            Set(music, "entryAnimation", Animated(go));
            Set(music, "audioSource", go.AddComponent<AudioSource>());
            var selection = Item<SongSelectionPopup>(go.transform, "Song selection");
            GameObject list = Child(selection.transform, "Songs", true);
            // The list's scroll view content sits inside its viewport.
            var scroll = list.AddComponent<ScrollRect>();
            scroll.viewport = (RectTransform)Child(list.transform, "Viewport", true).transform;
            scroll.content = (RectTransform)Child(scroll.viewport, "Content", true).transform;
            var songsList = list.AddComponent<SongsListView>();
            Set(songsList, "targetScrollRect", scroll);
            Set(songsList, "buttonsController", list.AddComponent<UniversalButtonsController>());
            // Moving through the list selects (and previews) a song; Select is the popup's.
            var songsNavigation = list.AddComponent<UniversalButtonsNavigation>();
            // Setting this field makes moving through the list select each row.
            Set(songsNavigation, "selectOnNavigation", true);
            Set(songsList, "buttonsNavigation", songsNavigation);
            // The rows come from the default, add-new and pooled custom song rows.
            Set(songsList, "defaultSongRow", Item<ActionRow>(scroll.content, "Default song"));
            Set(songsList, "addNewSongRow", Item<ActionRow>(scroll.content, "Add new song"));
            // The custom row template has edit and delete buttons and is the pool's template.
            var row = Item<CustomSongRow>(scroll.content, "Custom song");
            Set(row, "editBtn", Button(row.transform, "Edit"));
            Set(row, "deleteBtn", Button(row.transform, "Delete"));
            Set(songsList, "customSongRowsPool", Pool(row));
            Set(selection, "songsListView", songsList);
            Set(selection, "selectBtn", Button(selection.transform, "Select"));
            Set(selection, "backBtn", Button(selection.transform, "Back"));
            Set(selection, "hintsPanelController", Hints(selection.transform));
            Set(music, "songSelectionPopup", selection);
            var oldPopup = Item<SongConfigurationPopup>(go.transform, "Song configuration popup");
            // The old configuration popup is switched off once created, while still being assigned
            // below.
            oldPopup.gameObject.SetActive(false);
            Set(music, "songConfigurationPopup", oldPopup);
            Set(music, "songConfigurationScreen", BuildSongConfigurationScreen(go.transform, popupManager));
            // Error and too-short messages come from the "UI" table.
            Set(music, "errorLString", new UnityEngine.Localization.LocalizedString("UI", "Error"));
            Set(music, "tooShortClipMessageLString", new UnityEngine.Localization.LocalizedString("UI", "Song_too_short"));
            Set(music, "commonPopupsCreator", commonPopupsCreator);
            Set(music, "popupManager", popupManager);
            // Returned to the level select screen.
            return music;
        }

        /// <summary>
        /// The configuration of a player's song: the whole song's waveform with the trimmed range
        /// lit and a play/pause button, the tempo and offset section, and the trimming screen its
        /// trim button opens. It steps through its buttons and sliders.
        /// </summary>
        private SongConfigurationScreen BuildSongConfigurationScreen(Transform parent, PopupManager popupManager)
        {
            // The configuration screen's song name field is localized.
            var screen = Item<SongConfigurationScreen>(parent, "Song configuration screen", "songNameTextField");
            Transform go = screen.transform;
            Set(screen, "entryAnimation", Animated(go.gameObject));
            Set(screen, "audioSource", go.gameObject.AddComponent<AudioSource>());
            // The playback section holds an area, a waveform and a play/pause button.
            var playback = Item<PlaybackSection>(go, "Playback");
            Item<PlaybackArea>(playback.transform, "Playback area");
            Item<WaveformImage>(playback.transform, "Waveform");
            Set(Item<PlayPauseButton>(playback.transform, "Play pause"), "floatingBtn", Button(playback.transform, "Play"));
            // Links the playback section's empty component fields to its own parts, such as the
            // area and waveform made above.
            Parts(playback.gameObject);
            Set(screen, "playbackSection", playback);

            var section = Item<ConfigurationSection>(go, "Configuration");
            // The section's highlight controller is made through Item, so Leaves fills its plain
            // fields too.
            var highlight = Item<SettingsHighlightController>(section.transform, "Highlight controller");
            // A close-up is a waveform window with beat markers and its own playback area.
            Set(section, "waveformCloseup", Closeup(section.transform, "Waveform close-up"));
            Set(section, "bpmSliderSetting", Slider(section.transform, "Tempo slider", highlight));
            Set(section, "beatOffsetSliderSetting", Slider(section.transform, "Offset slider", highlight));
            Set(section, "bpmInputField", InputField(section.transform, "Tempo field"));
            Set(section, "beatOffsetInputField", InputField(section.transform, "Offset field"));
            Set(section, "autoDetectBtn", Button(section.transform, "Detect"));
            Set(screen, "configurationSection", section);

            // Each button's field is name + "Btn", for example "trimBtn".
            foreach (string name in new[] { "apply", "back", "trim", "help" })
            {
                Set(screen, name + "Btn", Button(go, name));
            }
            Set(screen, "buttonsController", go.gameObject.AddComponent<UniversalButtonsController>());
            Set(screen, "buttonsNavigation", go.gameObject.AddComponent<UniversalButtonsNavigation>());
            Set(screen, "focus", Item<DarkRectanglesFocus>(go, "Focus"));
            Set(screen, "segmentVisualisationLines", Lines(go, "Close-up lines"));
            Set(screen, "hintsPanelController", Hints(go));
            // The trimming screen is a sibling under the same parent, not a child of this screen.
            Set(screen, "songTrimmingScreen", BuildSongTrimmingScreen(parent));
            Set(screen, "popupManager", popupManager);
            Set(screen, "popupCreator", popupCreator);
            // The help popup template sits under the shared popup manager.
            Set(screen, "helpPopupTemplate", PopupTemplate(popupManager.transform, "Song configuration help popup"));
            // The metronome uses the first "Master" mixer group.
            Set(screen, "metronomeMixerGroup", mixer.FindMatchingGroups("Master")[0]);
            return screen;
        }

        /// <summary>
        /// The trimming of a player's song: the whole song's waveform with handles for the trim
        /// start and end and their text fields, and a close-up of each end with its own handle.
        /// </summary>
        private SongTrimmingScreen BuildSongTrimmingScreen(Transform parent)
        {
            // The trimming screen's song name field is localized.
            var screen = Item<SongTrimmingScreen>(parent, "Song trimming screen", "songNameTextField");
            Transform go = screen.transform;
            Set(screen, "audioSource", go.gameObject.AddComponent<AudioSource>());
            Set(screen, "entryAnimation", Animated(go.gameObject));
            // The playback area has its own input handler, and both go to the screen.
            var area = Item<PlaybackArea>(go, "Playback area");
            Set(screen, "playbackArea", area);
            var areaInput = area.gameObject.AddComponent<PlaybackAreaInputHandler>();
            Set(areaInput, "playbackArea", area);
            Set(screen, "playbackAreaInputHandler", areaInput);
            Set(screen, "waveformImage", Item<WaveformImage>(go, "Waveform"));
            Set(screen, "waveformFocus", Item<DarkRectanglesFocus>(go, "Focus"));
            Set(screen, "backBtn", Button(go, "Back"));
            Set(screen, "hintsPanelController", Hints(go));
            // Builds each end's handle, field, close-up, close-up handle, focus and lines. The
            // field names follow the pattern "trimStartHandle", "waveformCloseupEndFocus".
            foreach (string end in new[] { "Start", "End" })
            {
                // The main handles sit on the playback area.
                Set(screen, $"trim{end}Handle", TrimHandle(area.transform, $"Trim {end} handle"));
                Set(screen, $"trim{end}InputField", InputField(go, $"Trim {end} field"));
                WaveformCloseup closeup = Closeup(go, $"{end} close-up");
                Set(screen, $"waveformCloseup{end}", closeup);
                // Each close-up has its own trim handle.
                Set(screen, $"waveformCloseup{end}TrimHandle", TrimHandle(closeup.transform, "Trim handle"));
                Set(screen, $"waveformCloseup{end}Focus", Item<DarkRectanglesFocus>(closeup.transform, "Focus"));
                // The close-up lines are children of the screen, not of the close-up.
                Set(screen, $"waveformCloseup{end}Lines", Lines(go, $"{end} close-up lines"));
            }
            // Returned to the configuration screen.
            return screen;
        }

        /// <summary>
        /// A close-up of the song's waveform over a window of its time, with the beat markers over
        /// and under it and a playback area scrubbed with the mouse.
        /// </summary>
        private WaveformCloseup Closeup(Transform parent, string name)
        {
            // Its playback area gets an input handler, and the marker pools use Image templates.
            var closeup = Item<WaveformCloseup>(parent, name);
            Item<PlaybackArea>(closeup.transform, "Playback area").gameObject.AddComponent<PlaybackAreaInputHandler>();
            Item<WaveformImage>(closeup.transform, "Waveform");
            var markers = Item<WaveformBeatMarkers>(closeup.transform, "Beat markers");
            Set(markers, "markersPool", Pool(Child(markers.transform, "Marker", true).AddComponent<Image>()));
            Set(markers, "underWaveformMarkersPool", Pool(Child(markers.transform, "Marker under", true).AddComponent<Image>()));
            // Links the close-up's empty component fields to its own parts, such as its area,
            // waveform and markers.
            Parts(closeup.gameObject);
            // Each call builds a separate close-up.
            return closeup;
        }

        /// <summary>
        /// The handle's playbackArea field takes the area's transform.
        /// </summary>
        private TrimHandle TrimHandle(Transform area, string name)
        {
            var handle = Child(area, name, true).AddComponent<TrimHandle>();
            Set(handle, "playbackArea", area);
            // Fills the handle's remaining plain fields.
            Leaves(handle);
            return handle;
        }

        /// <summary>
        /// Two line renderers, left and right, on the lines object.
        /// </summary>
        private SegmentVisualisationLines Lines(Transform parent, string name)
        {
            var lines = Child(parent, name, true).AddComponent<SegmentVisualisationLines>();
            Set(lines, "leftLine", Child(lines.transform, "Left", true).AddComponent<UnityEngine.UI.Extensions.UILineRenderer>());
            Set(lines, "rightLine", Child(lines.transform, "Right", true).AddComponent<UnityEngine.UI.Extensions.UILineRenderer>());
            // Each call makes a new set of lines.
            return lines;
        }

        /// <summary>
        /// Every input field gets a "Text" child as its text component.
        /// </summary>
        private static TMP_InputField InputField(Transform parent, string name)
        {
            var field = Child(parent, name, true).AddComponent<TMP_InputField>();
            field.textComponent = Child(field.transform, "Text", true).AddComponent<TextMeshProUGUI>();
            // Returned without any Leaves pass.
            return field;
        }

        /// <summary>
        /// The profile select screen with four profile items.
        /// </summary>
        private ProfileSelectScreen BuildProfileSelectScreen(Transform ui)
        {
            GameObject go = Child(ui, "Profile select screen", true);
            var screen = go.AddComponent<ProfileSelectScreen>();
            GameObject items = Child(go.transform, "Profiles", true);
            // Profile navigation runs horizontally and selects on move.
            Set(screen, "itemsNavigation", Sideways(items.AddComponent<ProfileItemsNavigation>()));
            Set(screen, "itemsController", items.AddComponent<ProfileItemsController>());
            // Exactly four profile items, named "Profile 1" to "Profile 4".
            for (int i = 0; i < 4; i++)
            {
                Item<ProfileItem>(items.transform, $"Profile {i + 1}");
            }
            // Back and select buttons, hints and a slide animation on the screen object.
            Set(screen, "backBtn", Button(go.transform, "Back"));
            Set(screen, "selectBtn", Button(go.transform, "Select"));
            Set(screen, "hintsController", Hints(go.transform));
            // SidewaysSlide adds a CanvasGroup if the screen object has none.
            Set(screen, "sidewaysSlideAnimation", SidewaysSlide(go));
            return screen;
        }

        /// <summary>
        /// The difficulty select screen with four difficulty items.
        /// </summary>
        private DifficultySelectScreen BuildDifficultySelectScreen(Transform ui, PopupManager popupManager)
        {
            GameObject go = Child(ui, "Difficulty select screen", true);
            var screen = go.AddComponent<DifficultySelectScreen>();
            GameObject items = Child(go.transform, "Difficulty levels", true);
            // Difficulty navigation runs horizontally and selects on move.
            Set(screen, "itemsNavigation", Sideways(items.AddComponent<DifficultyLevelItemNavigation>()));
            Set(screen, "itemsController", items.AddComponent<DifficultyLevelItemButtonsController>());
            // Four items named after the difficulties, in this order.
            foreach (string name in new[] { "Easy", "Normal", "Hard", "Hardcore" })
            {
                Item<DifficultyLevelItem>(items.transform, name);
            }
            Set(screen, "backBtn", Button(go.transform, "Back"));
            Set(screen, "nextBtn", Button(go.transform, "Next"));
            Set(screen, "hintsController", Hints(go.transform));
            Set(screen, "sidewaysSlideAnimation", SidewaysSlide(go));
            // The screen uses the given popup manager and the shared common popups creator.
            Set(screen, "popupManager", popupManager);
            Set(screen, "popupsCreator", commonPopupsCreator);
            // Returned to the main menu.
            return screen;
        }

        /// <summary>
        /// A keychains selection screen is built for each caller: main menu, pause menu and death
        /// menu.
        /// </summary>
        private KeychainsSelectScreen BuildKeychainsSelectScreen(Transform ui, PopupManager popupManager)
        {
            GameObject go = Child(ui, "Keychains select screen", true);
            var screen = go.AddComponent<KeychainsSelectScreen>();
            // The shared game config holds the keychains.
            Set(screen, "gameConfig", gameConfig);
            Set(screen, "backBtn", Button(go.transform, "Back"));
            Set(screen, "nextBtn", Button(go.transform, "Next"));
            Set(screen, "hintsController", Hints(go.transform));
            Set(screen, "sidewaysSlideAnimation", SidewaysSlide(go));
            // The screen shows a level item with its keychain icon.
            Set(screen, "levelItem", LevelItem(go.transform));

            GameObject slots = Child(go.transform, "Slots", true);
            var keychainsSlots = slots.AddComponent<KeychainsSlots>();
            // The slot template's keychain name is localized.
            Set(keychainsSlots, "slotsPool", Pool(Item<KeychainSlotItem>(slots.transform, "Slot", "keychainName")));
            Set(screen, "keychainsSlots", keychainsSlots);

            GameObject grid = Child(go.transform, "Keychains", true);
            var itemsGrid = grid.AddComponent<KeychainItemsGrid>();
            // The keychain item template has an input icon.
            var keychainItem = Item<KeychainItem>(grid.transform, "Keychain");
            Set(keychainItem, "inputIcon", InputIcon(keychainItem.transform));
            Set(itemsGrid, "itemsPool", Pool(keychainItem));
            Set(itemsGrid, "itemsController", grid.AddComponent<KeychainItemsController>());
            // The grid's rows run left to right; up and down move between rows.
            var gridNavigation = grid.AddComponent<KeychainItemsNavigation>();
            // The grid's navigation axis is horizontal.
            Set(gridNavigation, "axis", NavigationAxis.Horizontal);
            Set(itemsGrid, "navigation", gridNavigation);
            // The grid uses a GridLayoutGroup on its own object.
            Set(itemsGrid, "gridLayout", grid.AddComponent<GridLayoutGroup>());
            Set(screen, "keychainItemsGrid", itemsGrid);
            // The description's title and description texts are localized.
            Set(screen, "keychainDescription", Item<KeychainDescription>(go.transform, "Description", "title", "description"));

            Set(screen, "popupCreator", popupCreator);
            Set(screen, "popupManager", popupManager);
            // The unapplied-changes popup template sits under the given popup manager.
            Set(screen, "unappliedChangesPopupTemplate", PopupTemplate(popupManager.transform, "Unapplied changes popup"));
            // The chapter name field gets a localized text.
            Leaves(screen, "chapterName");
            return screen;
        }

        /// <summary>
        /// The simple calibration screen with sliders, buttons, input delays and hints.
        /// </summary>
        private SimpleCalibrationScreen BuildCalibrationScreen(Transform ui)
        {
            GameObject go = Child(ui, "Calibration screen", true);
            var screen = go.AddComponent<SimpleCalibrationScreen>();
            Set(screen, "entryAnimation", Animated(go));
            // Its highlight controller is separate from the settings screen's.
            var highlight = Child(go.transform, "Highlight controller", true).AddComponent<SettingsHighlightController>();
            Leaves(highlight);
            GameObject sliders = Child(go.transform, "Sliders", true);
            // The sliders object carries the screen's navigation.
            Set(screen, "settingsNavigation", sliders.AddComponent<SettingsNavigation>());
            Set(screen, "inputCorrectionSlider", Slider(sliders.transform, "Input correction", highlight));
            Set(screen, "visualDelaySlider", Slider(sliders.transform, "Visual delay", highlight));
            // Each button's field is name + "Btn".
            foreach (string name in new[] { "registerInput", "accept", "discard" })
            {
                Set(screen, name + "Btn", Button(go.transform, name));
            }
            GameObject delays = Child(go.transform, "Input delays", true);
            var inputDelays = delays.AddComponent<InputDelaysUI>();
            // Input delay rows are pooled with a localized feedback text.
            Set(inputDelays, "rowsPool", Pool(Item<InputDelayRow>(delays.transform, "Row", "feedbackText")));
            Set(screen, "inputDelaysUI", inputDelays);
            Set(screen, "hintsPanelController", Hints(go.transform));
            // The calibration song is a silent 120 BPM song.
            Set(screen, "calibrationSong", Song("Calibration song", 120f));
            // Runs after every explicit Set.
            Leaves(screen);
            return screen;
        }

        // ---- prefab-like pieces ----

        private MenuButton MenuButton(Transform parent, string name)
        {
            // A menu button with a target image, pointer events and two exit animations.
            GameObject go = Child(parent, name, true);
            var button = go.AddComponent<MenuButton>();
            // The image child holds the Image and the pointer events.
            GameObject image = Child(go.transform, "Image", true);
            Set(button, "targetImage", image.AddComponent<Image>());
            image.AddComponent<PointerEvents>();
            // The exit animation targets the button itself; the selected exit animation targets
            // the image.
            Set(button, "exitScreenAnim", Animated(go));
            Set(button, "exitScreenSelectedAnim", Animated(image));
            // Fills the button's remaining plain fields.
            Leaves(button);
            return button;
        }

        /// <summary>
        /// A floating button carrying its image, pointer events, hover, canvas group, label and
        /// input icon.
        /// </summary>
        private FloatingButton Button(Transform parent, string name)
        {
            GameObject go = Child(parent, name, true);
            var button = go.AddComponent<FloatingButton>();
            Set(button, "image", go.AddComponent<Image>());
            Set(button, "pointerEvents", go.AddComponent<PointerEvents>());
            Set(button, "buttonHover", go.AddComponent<ButtonHover>());
            Set(button, "canvasGroup", go.AddComponent<CanvasGroup>());
            // The label is a localized "Text" child, made but not assigned to a field.
            LocalizedText(go.transform, "Text");
            Set(button, "inputIcon", InputIcon(go.transform));
            // Fills the button's remaining plain fields after the explicit ones.
            Leaves(button);
            return button;
        }

        /// <summary>
        /// Builds an icon with gamepad and desktop halves as children.
        /// </summary>
        internal AdaptiveInputActionIcon InputIcon(Transform parent)
        {
            GameObject go = Child(parent, "Input icon", true);
            var icon = go.AddComponent<AdaptiveInputActionIcon>();
            GameObject gamepad = Child(go.transform, "Gamepad", true);
            var gamepadIcon = gamepad.AddComponent<GamepadBindingIcon>();
            // The gamepad half uses the shared gamepadIcons.
            Set(gamepadIcon, "image", gamepad.AddComponent<Image>());
            Set(gamepadIcon, "gamepadIcons", gamepadIcons);
            GameObject desktop = Child(go.transform, "Desktop", true);
            var desktopIcon = desktop.AddComponent<DesktopBindingIconDefault>();
            Set(desktopIcon, "image", desktop.AddComponent<Image>());
            Set(icon, "gamepadBindingIcon", gamepadIcon);
            // The desktop half goes to the icon's field named "dekstopBindingIcon".
            Set(icon, "dekstopBindingIcon", desktopIcon);
            return icon;
        }

        /// <summary>
        /// A popup template with an entry animation, a title section and a message.
        /// </summary>
        private PopupTemplate PopupTemplate(Transform parent, string name)
        {
            GameObject go = Child(parent, name, true);
            var template = go.AddComponent<PopupTemplate>();
            Set(template, "entryAnimation", Animated(go));
            // The title has a horizontal layout and a localized text.
            GameObject title = Child(go.transform, "Title", true);
            title.AddComponent<HorizontalLayoutGroup>();
            Set(template, "titleSection", title);
            Set(template, "titleText", LocalizedText(title.transform, "Text"));
            TextMeshProUGUI message = LocalizedText(go.transform, "Message");
            Set(template, "defaultContent", message);
            // The message text gets a link handler on its object.
            Set(template, "linkHandler", message.gameObject.AddComponent<TMProLinkHandler>());
            // Fills the template's remaining plain fields.
            Leaves(template);
            return template;
        }

        /// <summary>
        /// A hints panel with one template hint.
        /// </summary>
        private HintsPanelController Hints(Transform parent)
        {
            GameObject go = Child(parent, "Hints", true);
            var hints = go.AddComponent<HintsPanelController>();
            Set(hints, "layout", go.AddComponent<HorizontalLayoutGroup>());
            GameObject hint = Child(go.transform, "Hint", true);
            var inputHint = hint.AddComponent<InputHint>();
            // The hint's text has a LocalizeStringEvent, added by LocalizedText, which the hint is
            // given.
            TextMeshProUGUI text = LocalizedText(hint.transform, "Text");
            Set(inputHint, "text", text);
            Set(inputHint, "localizeStringEvent", text.GetComponent<LocalizeStringEvent>());
            Set(inputHint, "inputIcon", InputIcon(hint.transform));
            Set(inputHint, "contentSizeFitter", hint.AddComponent<ContentSizeFitter>());
            Set(inputHint, "layout", hint.AddComponent<HorizontalLayoutGroup>());
            Set(inputHint, "canvasGroup", hint.AddComponent<CanvasGroup>());
            // The panel keeps the template hint.
            Set(hints, "inputHintTemplate", inputHint);
            return hints;
        }

        /// <summary>
        /// A row of items picked with left and right: moving selects the item, and Select is left
        /// to the screen, which confirms the selection.
        /// </summary>
        private static T Sideways<T>(T navigation) where T : Component
        {
            // Both fields are set through reflection, so any component with these two fields works
            // here.
            Set(navigation, "axis", NavigationAxis.Horizontal);
            Set(navigation, "selectOnNavigation", true);
            // Returned so it can be passed straight into a Set.
            return navigation;
        }

        /// <summary>
        /// A sideways slide animation targeting the object's own transform.
        /// </summary>
        private SidewaysSlideAnimationMB SidewaysSlide(GameObject go)
        {
            var slide = go.AddComponent<SidewaysSlideAnimationMB>();
            Set(slide, "rectTransform", go.transform);
            // Reuses the object's CanvasGroup if it has one, otherwise adds one.
            Set(slide, "canvasGroup", go.GetComponent<CanvasGroup>() ?? go.AddComponent<CanvasGroup>());
            // Each call adds a new slide component to the given object.
            return slide;
        }

        /// <summary>
        /// A slider setting with its Slider, pointer events, highlight controller and value label.
        /// </summary>
        private SliderSetting Slider(Transform parent, string name, SettingsHighlightController highlight)
        {
            GameObject go = Child(parent, name, true);
            var setting = go.AddComponent<SliderSetting>();
            var slider = go.AddComponent<Slider>();
            Set(setting, "slider", slider);
            Set(setting, "pointerEvents", go.AddComponent<PointerEvents>());
            Set(setting, "settingsHighlightController", highlight);
            // The value label shows the same slider's value through its text.
            var label = Child(go.transform, "Value", true).AddComponent<SliderLabel>();
            Set(label, "slider", slider);
            Set(label, "text", label.gameObject.AddComponent<TextMeshProUGUI>());
            Set(setting, "sliderLabel", label);
            // Fills the setting's remaining plain fields.
            Leaves(setting);
            return setting;
        }

        /// <summary>
        /// A toggle setting with its Toggle, canvas group and pointer events.
        /// </summary>
        private ToggleSetting Toggle(Transform parent, string name, SettingsHighlightController highlight)
        {
            GameObject go = Child(parent, name, true);
            var setting = go.AddComponent<ToggleSetting>();
            Set(setting, "toggle", go.AddComponent<Toggle>());
            Set(setting, "canvasGroup", go.AddComponent<CanvasGroup>());
            Set(setting, "pointerEvents", go.AddComponent<PointerEvents>());
            Set(setting, "settingsHighlightController", highlight);
            // No Leaves pass runs for toggles.
            return setting;
        }

        /// <summary>
        /// A dropdown setting with a TMP_Dropdown, caption, template list and item.
        /// </summary>
        private T Dropdown<T>(Transform parent, string name, SettingsHighlightController highlight, SettingsScreen screen) where T : Component
        {
            GameObject go = Child(parent, name, true);
            var setting = go.AddComponent<T>();
            var dropdown = go.AddComponent<TMP_Dropdown>();
            // The caption is a text child.
            dropdown.captionText = Child(go.transform, "Caption", true).AddComponent<TextMeshProUGUI>();
            // The open list is a copy of a hidden template: a scroll view with one item to clone.
            GameObject template = Child(go.transform, "Template", true);
            // The template holds a ScrollRect and one item.
            template.AddComponent<ScrollRect>();
            GameObject item = Child(template.transform, "Item", true);
            var dropdownItem = item.AddComponent<TMP_Dropdown.DropdownItem>();
            dropdown.itemText = Child(item.transform, "Item label", true).AddComponent<TextMeshProUGUI>();
            // The dropdown item's text and toggle are set through their private m_ fields.
            Set(dropdownItem, "m_Text", dropdown.itemText);
            Set(dropdownItem, "m_Toggle", item.AddComponent<Toggle>());
            // The dropdown's template is set through its private m_Template field.
            Set(dropdown, "m_Template", template.transform);
            Set(setting, "dropdown", dropdown);
            Set(setting, "pointerEvents", go.AddComponent<PointerEvents>());
            // The page passed in has its SettingsNavigation from Page, which this reads.
            Set(setting, "settingsNavigation", parent.GetComponent<SettingsNavigation>());
            Set(setting, "settingsHighlightController", highlight);
            // The setting is given the screen it belongs to.
            Set(setting, "settingsScreen", screen);
            return setting;
        }

        /// <summary>
        /// A level item with a localized name and a keychain icon.
        /// </summary>
        private LevelItem LevelItem(Transform parent)
        {
            var item = Item<LevelItem>(parent, "Level item", "nameText");
            var keychainIcon = Item<LevelItemKeychainIcon>(item.transform, "Keychain icon");
            Set(item, "keychainIcon", keychainIcon);
            // Returned for use as a pool template or as a single item.
            return item;
        }

        /// <summary>
        /// A list entry or panel whose fields point at plain parts of its own.
        /// </summary>
        private T Item<T>(Transform parent, string name, params string[] localizedTexts) where T : Component
        {
            // The item sits on its own UI child.
            var item = Child(parent, name, true).AddComponent<T>();
            // Fields named in localizedTexts get localized texts; the others get plain parts.
            Leaves(item, localizedTexts);
            // Returned for further wiring by the caller.
            return item;
        }

        private EntryAnimation Animated(GameObject go)
        {
            // The entry animation's target is the object's own transform.
            var animation = go.AddComponent<EntryAnimation>();
            Set(animation, "target", go.transform);
            // Each call adds a new animation to the given object.
            return animation;
        }

        /// <summary>
        /// A text filled from a localized string: the scene wires the event's update to the text
        /// with a persistent listener, which a copy of the text keeps.
        /// </summary>
        private static TextMeshProUGUI LocalizedText(Transform parent, string name)
        {
            // The text is a UI child with a TextMeshProUGUI.
            GameObject go = Child(parent, name, true);
            var text = go.AddComponent<TextMeshProUGUI>();
            // The localize event updates the text through SetText.
            go.AddComponent<LocalizeStringEvent>().OnUpdateString.AddPersistentListener(text.SetText);
            // Callers may assign the text to a field or leave it unassigned.
            return text;
        }

        private static FieldPool<T> Pool<T>(T template) where T : Component
        {
            // The pool holds its template in the private instanceTemplate field.
            var pool = new FieldPool<T>();
            Set(pool, "instanceTemplate", template);
            // Each call makes a new pool.
            return pool;
        }

        private VolumeControl Volume(string name, string parameter)
        {
            // The volume control is a named asset.
            var volume = Asset<VolumeControl>(name);
            // Every volume control uses the first "Master" mixer group.
            Set(volume, "AudioMixerGroup", mixer.FindMatchingGroups("Master")[0]);
            Set(volume, "volumeParameter", parameter);
            // Each exposed parameter starts at 0.
            mixer.SetFloat(parameter, 0f);
            // Returned for the volumes array.
            return volume;
        }

        /// <summary>
        /// A song of one silent segment of eight beats.
        /// </summary>
        private static SegmentedSong Song(string name, float bpm)
        {
            // The song is a named asset.
            var song = Asset<SegmentedSong>(name);
            const int frequency = 44100;
            // Eight beats at a given tempo last 8 × 60 / bpm seconds. At 120 BPM that is 4
            // seconds, or 176400 samples per channel, in a two-channel 44100 Hz clip.
            var clip = AudioClip.Create(name + " segment", (int)(frequency * 8 * 60f / bpm), 2, frequency, false);
            // Init gets the tempo, an offset of 0, null as its third argument and one
            // medium-intensity segment.
            song.Init(bpm, 0f, null, new[] { new SegmentedSong.Segment(clip, MusicIntensity.Medium) });
            // Every Song call returns a new asset.
            return song;
        }

        /// <summary>
        /// A model's animator data, as baked from its controller: the states timed to the beat.
        /// </summary>
        internal static AnimatorControllerData AnimatorData(params string[] states)
        {
            // Each call makes a new data asset.
            var data = Asset<AnimatorControllerData>("Animator data");
            // Each state gets an empty Motion and a speed of 1; a state name given twice writes
            // the same entries again.
            foreach (string state in states)
            {
                ((IDictionary<string, Motion>)Get(data, "statesMotions"))[state] = new Motion();
                ((IDictionary<string, float>)Get(data, "statesSpeeds"))[state] = 1f;
            }
            // BuildPlayer's two models share the asset returned here.
            return data;
        }

        private static T Asset<T>(string name) where T : ScriptableObject
        {
            // Makes a new named instance of any ScriptableObject type.
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            // Each call returns a distinct instance.
            return asset;
        }

        private GameObject Canvas(string name)
        {
            // The canvas is a root with a RectTransform and is switched on in Build's loop.
            GameObject go = Root(name, true);
            go.AddComponent<Canvas>();
            go.AddComponent<CanvasScaler>();
            // Each canvas gets a Canvas and a CanvasScaler.
            return go;
        }

        /// <summary>
        /// A root object, kept inactive until the whole scene is built; an object that is inactive
        /// in the scene stays so.
        /// </summary>
        private GameObject Root(string name, bool ui = false, bool active = true)
        {
            // UI roots get a RectTransform from the start.
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            // Switched off at once, so nothing under it wakes until Build's loop.
            go.SetActive(false);
            // Added in creation order, which is the order of switching on.
            roots.Add(go);
            if (!active)
            {
                // Roots listed here stay off after Build.
                inactiveRoots.Add(go);
            }
            // Returned for the caller to wire.
            return go;
        }

        private static GameObject Child(Transform parent, string name, bool ui = false)
        {
            // UI children get a RectTransform from the start.
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            // Passing false keeps the child's local position, rotation and scale as they are.
            go.transform.SetParent(parent, false);
            // Returned for the caller to add components to.
            return go;
        }

        // ---- serialized fields ----

        private static readonly Type[] LeafTypes =
        {
            typeof(GameObject), typeof(RectTransform), typeof(Image), typeof(RawImage), typeof(TextMeshProUGUI),
            typeof(TMP_Text), typeof(CanvasGroup), typeof(LayoutElement), typeof(HorizontalLayoutGroup),
            typeof(ContentSizeFitter), typeof(SoundEffect)
        };

        /// <summary>
        /// Gives each still empty serialized field of a plain kind (a text, an image, a sub-object,
        /// a layout piece) a part of its own under the component, as a prefab's fields point at its
        /// parts; sound fields get the silent sound.
        /// </summary>
        internal void Leaves(Component component, params string[] localizedTexts)
        {
            // Walks the component's own class and its base classes while they stay in the game's
            // assembly, so engine base classes are never scanned.
            for (Type type = component.GetType(); type != null && type.Assembly == typeof(GameManager).Assembly; type = type.BaseType)
            {
                // Only fields declared on each class are taken, so none is scanned twice.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Skips fields that are neither public nor marked SerializeField, fields
                    // already set, and fields whose type is not exactly in the leaf list. A field
                    // of a base type such as Graphic is therefore left alone.
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.GetValue(component) != null
                        || !LeafTypes.Contains(field.FieldType))
                    {
                        continue;
                    }
                    // Sound fields get the shared silent sound.
                    if (field.FieldType == typeof(SoundEffect))
                    {
                        field.SetValue(component, silence);
                        continue;
                    }
                    // Fields named in localizedTexts get a localized text child named after the
                    // field.
                    if (localizedTexts.Contains(field.Name))
                    {
                        field.SetValue(component, LocalizedText(component.transform, field.Name));
                        continue;
                    }
                    // Otherwise a UI child named after the field is made.
                    GameObject part = Child(component.transform, field.Name, true);
                    // A TMP_Text field gets a TextMeshProUGUI component.
                    Type partType = field.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : field.FieldType;
                    // A GameObject field takes the child itself, a RectTransform field takes its
                    // transform, and any other leaf type gets a new component of that type on the
                    // child.
                    field.SetValue(component, partType == typeof(GameObject) ? part : partType == typeof(RectTransform) ? part.transform : part.AddComponent(partType));
                }
            }
        }

        /// <summary>
        /// Points each still empty serialized field of the object's components (and of the
        /// serializable parts of those) at the object's own part of that kind, as a prefab's fields
        /// point at its parts: a component (not a bare transform), an interface held in a container,
        /// and the "user" object its actions act for; sound fields get the silent sound. The nearest
        /// part is taken: one on the component's own object or below it, else any.
        /// </summary>
        internal void Parts(GameObject go)
        {
            // Every component on the object or below it, inactive ones included, gets its empty
            // fields linked.
            foreach (Component component in go.GetComponentsInChildren<Component>(true))
            {
                // Candidates are the component's own subtree first, then the whole object's. The
                // first match found is therefore the nearest one, and duplicates between the two
                // lists do not matter.
                Component[] parts = component.GetComponentsInChildren<Component>(true).Concat(go.GetComponentsInChildren<Component>(true)).ToArray();
                // Starts at depth 0 with the whole object as the "user".
                FillParts(component, go, parts, 0);
            }
        }

        /// <summary>
        /// Fills the target's empty serialized fields from parts and recurses into nested
        /// serializable game classes.
        /// </summary>
        private void FillParts(object target, GameObject user, Component[] parts, int depth)
        {
            // Walks base classes only while they stay in the game's assembly.
            for (Type type = target.GetType(); type != null && type.Assembly == typeof(GameManager).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only public or SerializeField fields are filled.
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))))
                    {
                        continue;
                    }
                    // The current value decides which case applies.
                    object value = field.GetValue(target);
                    // A container is filled only when its Result is empty, with the first part of
                    // the Result's type.
                    if (value is IUnifiedContainerBase.IUnifiedContainerBase container)
                    {
                        // Result must exist on the container's class.
                        PropertyInfo result = container.GetType().GetProperty("Result");
                        if (result.GetValue(container) == null)
                        {
                            // When no part matches, Result stays null.
                            result.SetValue(container, parts.FirstOrDefault(x => result.PropertyType.IsInstanceOfType(x)));
                        }
                    }
                    else if (value == null && field.FieldType == typeof(SoundEffect))
                    {
                        // Empty sound fields get the silent sound.
                        field.SetValue(target, silence);
                    }
                    else if (value == null && typeof(Component).IsAssignableFrom(field.FieldType) && field.FieldType != typeof(Transform))
                    {
                        // Empty component fields take the first part of that type. Transform
                        // fields are skipped, so a bare transform is never linked.
                        field.SetValue(target, parts.FirstOrDefault(x => field.FieldType.IsInstanceOfType(x)));
                    }
                    else if (value == null && field.FieldType == typeof(GameObject) && field.Name.Trim('<').Split('>')[0].Equals("user", StringComparison.OrdinalIgnoreCase))
                    {
                        // A field named "user" gets the whole object. A property's backing field
                        // such as "<User>k__BackingField" loses its '<', is split at '>' to give
                        // "User", and matches without regard to case.
                        field.SetValue(target, user);
                    }
                    else if (value != null && depth < 3 && field.FieldType.IsClass && field.FieldType.Assembly == typeof(GameManager).Assembly
                             && field.FieldType.IsDefined(typeof(SerializableAttribute)))
                    {
                        // Recurses into set, serializable game classes only while depth is below
                        // 3, so at most three nested levels below the component are filled.
                        FillParts(value, user, parts, depth + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Sets a serialized field, as the engine's scene loading does; a [field: SerializeField]
        /// property is found by its name.
        /// </summary>
        public static void Set(object target, string name, object value) => Field(target, name).SetValue(target, value);

        /// <summary>
        /// Reads through the same lookup as Set, so a property's backing field is also found by its
        /// plain name.
        /// </summary>
        public static object Get(object target, string name) => Field(target, name).GetValue(target);

        /// <summary>
        /// Shared by Set and Get to find a field by name anywhere up the class chain.
        /// </summary>
        private static FieldInfo Field(object target, string name)
        {
            // Instance fields of any visibility, declared on each class in turn.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // Unlike Leaves, walks every base class, so private fields of engine base classes are
            // found too.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                // Tries the plain name first, then the backing field of an auto-property with that
                // name.
                FieldInfo field = type.GetField(name, flags) ?? type.GetField($"<{name}>k__BackingField", flags);
                // The first class in the chain that declares the name wins.
                if (field != null)
                {
                    // Returned to Set or Get.
                    return field;
                }
            }
            // A wrong or mistyped name stops Build with this exception, which names the target's
            // class and the field.
            throw new MissingFieldException(target.GetType().Name, name);
        }
    }
}
