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
using MibeNo.MovementSystems;
using MibeNo.UI;
using MibeNo.UI.Animations;
using MibeNo.Utility;
using NewSaveSystem;
using SettingsScreenSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using ValvaZa.CustomSongs;
using ValvaZa.Tips;

namespace MibeNo.Host
{
    internal sealed class SceneBuilder
    {
        private readonly List<GameObject> roots = new List<GameObject>();
        private readonly HashSet<GameObject> inactiveRoots = new HashSet<GameObject>();
        private Transform prefabs;
        private SoundEffect silence;
        private AudioMixer mixer;
        private GamepadIconsProvider gamepadIcons;
        private PopupCreator popupCreator;
        private CommonPopupsCreator commonPopupsCreator;
        private GameConfig gameConfig;
        private MainMenu mainMenu;

        public bool MainMenuShown => mainMenu != null && mainMenu.gameObject.activeInHierarchy && (bool)Get(mainMenu, "shown");

        /// <summary>
        /// Builds the scene with every root inactive, then activates the roots in order, so each
        /// Awake sees its fields set, as after the engine's scene load.
        /// </summary>
        public GameManager Build()
        {
            // Prefabs live under an inactive holder, so they never wake; Instantiate copies them.
            prefabs = Root("[Prefabs]", active: false).transform;
            silence = Asset<SoundEffect>("Silence");
            mixer = Asset<AudioMixer>("Mixer");
            gameConfig = Asset<GameConfig>("GameConfig");
            gamepadIcons = Asset<GamepadIconsProvider>("Gamepad icons");
            Set(gamepadIcons, "playStationIcons", Asset<PlayStationIcons>("PlayStation icons"));
            Set(gamepadIcons, "xboxIcons", Asset<XboxIcons>("Xbox icons"));
            Set(gamepadIcons, "spriteAssetTemplate", Asset<TMP_SpriteAsset>("Sprite asset template"));
            popupCreator = Asset<PopupCreator>("Popup creator");
            Set(popupCreator, "popupTemplatePrefab", PopupTemplate(prefabs, "Popup"));
            Set(popupCreator, "buttonPrefab", Button(prefabs, "Popup button"));
            commonPopupsCreator = Asset<CommonPopupsCreator>("Common popups creator");
            Set(commonPopupsCreator, "popupCreator", popupCreator);

            var volumes = new[]
            {
                Volume("Master volume", "MasterVolume"), Volume("Music volume", "MusicVolume"),
                Volume("Sound effects volume", "SoundEffectsVolume"), Volume("Metronome volume", "MetronomeVolume")
            };
            var latencySettings = Asset<LatencySettings>("User latency settings");

            Root("SmoothDSP").AddComponent<SmoothDSP>();
            Root("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            RythmContext rhythmContext = BuildRhythmContext(Root("RythmContext"), latencySettings);
            BuildInputManager();
            Root("GamepadVibrations").AddComponent<GamepadVibrationsController>();
            BuildTransitions();
            GameManager gameManager = BuildGameManager(rhythmContext, latencySettings, volumes);

            foreach (GameObject root in roots.Where(x => !inactiveRoots.Contains(x)))
            {
                root.SetActive(true);
            }
            return gameManager;
        }

        // ---- the game's root objects ----

        private GameManager BuildGameManager(RythmContext rhythmContext, LatencySettings latencySettings, VolumeControl[] volumes)
        {
            var gameManager = Root("GameManager").AddComponent<GameManager>();

            var levelsPlayer = Root("LevelsPlayer").AddComponent<LevelsPlayer>();
            var levelsManager = Root("LevelsManager").AddComponent<LevelsManager>();
            Set(levelsManager, "levelsPlayer", levelsPlayer);
            Set(levelsManager, "spawnEnemiesEvent", Asset<global::Utility.Events.VoidEvent>("Spawn enemies event"));
            Set(levelsManager, "enemyGroupSpawnSound", silence);

            GameObject saveSystems = Root("SaveSystems");
            var settingsSaveSystem = saveSystems.AddComponent<SettingsSaveSystem>();
            Set(settingsSaveSystem, "masterVolumeSetting", volumes[0]);
            Set(settingsSaveSystem, "musicVolumeSetting", volumes[1]);
            Set(settingsSaveSystem, "soundEffectsVolumeSetting", volumes[2]);
            Set(settingsSaveSystem, "metronomeVolumeSetting", volumes[3]);
            Set(settingsSaveSystem, "userLatencySettings", latencySettings);

            var tipsDefinitions = Root("TipsDefinitions").AddComponent<TipsDefinitions>();
            var tipsProvider = Root("TipsProvider").AddComponent<TipsProvider>();
            Set(tipsProvider, "tipsDefinitions", tipsDefinitions);
            Set(tipsProvider, "levelsManager", levelsManager);

            GameObject introCanvas = Canvas("Intro canvas");
            var introController = introCanvas.AddComponent<IntroController>();
            Set(introController, "photosensitivityWarningEntryAnim", Animated(Child(introCanvas.transform, "Photosensitivity warning", true)));

            // The calibration room has its own rhythm context and a player model; the game
            // switches the room off in GameManager.Start until calibration opens it.
            GameObject room = Root("RhythmCalibrationRoom");
            var calibrationRoom = room.AddComponent<RhythmCalibrationRoom>();
            Set(calibrationRoom, "rhythmContext", BuildRhythmContext(Child(room.transform, "RythmContext"), latencySettings));
            Set(calibrationRoom, "player", Child(room.transform, "Player").AddComponent<Player>());

            // The list of built-in and custom songs sits in the hidden music selection panel.
            GameObject songsList = Root("Custom songs list", true, active: false);

            Set(gameManager, "mainMenu", mainMenu = BuildMainMenu(rhythmContext, latencySettings, volumes));
            // The player template holds only its hub component: the character's parts (movement,
            // actions, model) belong to gameplay, which this scene stand-in does not carry.
            Set(gameManager, "player", Root("Player").AddComponent<Player>());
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
            // The chapters parent holds no chapters: the levels are not part of this scene stand-in.
            Set(gameManager, "mainChaptersParent", Root("Chapters").transform);
            Set(gameManager, "gameSaveSystem", saveSystems.AddComponent<GameSaveSystem>());
            Set(gameManager, "settingsSaveSystem", settingsSaveSystem);
            return gameManager;
        }

        private RythmContext BuildRhythmContext(GameObject go, LatencySettings latencySettings)
        {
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
            Set(context, "LatencySettings", latencySettings);
            Set(context, "MusicController", musicController);
            Set(context, "BeatSoundsScheduler", soundsScheduler);
            return context;
        }

        private void BuildInputManager()
        {
            GameObject go = Root("InputManager");
            var inputManager = go.AddComponent<InputManager>();
            var unityInputManager = Child(go.transform, "UnityInputManager").AddComponent<UnityInputManager>();
            var playerInput = unityInputManager.gameObject.AddComponent<PlayerInput>();
            // The component points at the game's input actions asset, the one InputMaster is made from.
            playerInput.actions = (InputActionAsset)Get(new InputMaster(), "asset");
            playerInput.neverAutoSwitchControlSchemes = true;
            Set(unityInputManager, "playerInput", playerInput);
            Set(unityInputManager, "mouseMovementTracking", unityInputManager.gameObject.AddComponent<MouseMovementTracking>());

            var desktopIcons = Asset<DesktopIconsSet>("Desktop icons");
            Set(desktopIcons, "spriteAssetTemplate", Asset<TMP_SpriteAsset>("Sprite asset template"));

            var glyphGenerator = Child(go.transform, "GlyphGenerator").AddComponent<GlyphGenerator>();
            Set(glyphGenerator, "renderCamera", glyphGenerator.gameObject.AddComponent<Camera>());
            Set(glyphGenerator, "label", Child(glyphGenerator.transform, "Label", true).AddComponent<TextMeshProUGUI>());

            // The scheme names are the control-scheme groups of the game's input actions.
            Set(inputManager, "defaultDesktopScheme", "Keyboard&Mouse");
            Set(inputManager, "defaultGamepadScheme", "Gamepad");
            Set(inputManager, "alternativeGamepadScheme", "Gamepad");
            Set(inputManager, "gamepadIcons", gamepadIcons);
            Set(inputManager, "unityInputManager", unityInputManager);
            Set(inputManager, "desktopIcons", desktopIcons);
            Set(inputManager, "glyphGenerator", glyphGenerator);
        }

        private void BuildTransitions()
        {
            GameObject canvas = Canvas("Transitions canvas");
            var transitions = canvas.AddComponent<ScreenTransitionsManager>();
            Set(transitions, "background", Animated(Child(canvas.transform, "Cover", true)));

            var swordCut = canvas.AddComponent<SwordCutTransition>();
            Set(swordCut, "upperHalf", Child(canvas.transform, "Upper half", true).transform);
            Set(swordCut, "lowerHalf", Child(canvas.transform, "Lower half", true).transform);
            Set(swordCut, "slash", Child(canvas.transform, "Slash", true).AddComponent<Image>());
        }

        // ---- main menu ----

        private MainMenu BuildMainMenu(RythmContext rhythmContext, LatencySettings latencySettings, VolumeControl[] volumes)
        {
            GameObject canvas = Canvas("Main menu canvas");
            Transform ui = canvas.transform;
            var menu = canvas.AddComponent<MainMenu>();

            GameObject background = Child(ui, "Background", true);
            Child(background.transform, "Sun rays", true).AddComponent<Image>();
            var popupManager = Child(ui, "Popups", true).AddComponent<PopupManager>();
            Set(popupManager, "background", Animated(Child(popupManager.transform, "Dim", true)));
            Set(popupManager, "graphicRaycaster", popupManager.gameObject.AddComponent<GraphicRaycaster>());

            Set(menu, "titleScreen", BuildTitleScreen(ui, popupManager));
            Set(menu, "profileSelectScreen", BuildProfileSelectScreen(ui));
            Set(menu, "settingsScreen", BuildSettingsScreen(ui, volumes));
            Set(menu, "chapterSelectScreen", BuildChapterSelectScreen(ui));
            Set(menu, "levelSelectScreen", BuildLevelSelectScreen(ui));
            Set(menu, "creditsScreen", BuildCreditsScreen(ui));
            Set(menu, "difficultySelectScreen", BuildDifficultySelectScreen(ui, popupManager));
            Set(menu, "keychainsSelectScreen", BuildKeychainsSelectScreen(ui, popupManager));
            Set(menu, "simpleCalibrationScreen", BuildCalibrationScreen(ui));
            Set(menu, "backgroundAnim", Animated(background));
            Set(menu, "userLatencySettings", latencySettings);
            Set(menu, "rhythmContext", rhythmContext);
            Set(menu, "background", background);
            Set(menu, "commonPopupsCreator", commonPopupsCreator);
            Set(menu, "popupManager", popupManager);
            // Popups draw over the screens.
            popupManager.transform.SetAsLastSibling();
            return menu;
        }

        private TitleScreen BuildTitleScreen(Transform ui, PopupManager popupManager)
        {
            GameObject go = Child(ui, "Title screen", true);
            var screen = go.AddComponent<TitleScreen>();
            Set(screen, "entryAnimation", Animated(go));

            GameObject buttons = Child(go.transform, "Buttons", true);
            Set(screen, "buttonsController", buttons.AddComponent<MenuButtonsController>());
            Set(screen, "menuNavigation", buttons.AddComponent<MenuNavigation>());
            // Slotted buttons are shown or hidden with their slot, depending on the profile.
            foreach (string name in new[] { "continue", "newGame", "levelSelect", "play", "startDemo", "changeProfile", "settings", "credits", "exit" })
            {
                GameObject slot = Child(buttons.transform, name + " slot", true);
                Set(screen, name + "Btn", MenuButton(slot.transform, name));
                if (name == "continue" || name == "newGame" || name == "levelSelect" || name == "startDemo")
                {
                    Set(screen, name + "BtnSlot", slot);
                }
            }

            GameObject visualiser = Child(go.transform, "Audio visualiser", true);
            var audioVisualiser = visualiser.AddComponent<MenuAudioVisualiser>();
            Set(audioVisualiser, "audioColumnsPool", Pool((RectTransform)Child(visualiser.transform, "Column", true).transform));
            Set(audioVisualiser, "perspectiveMaterial", new Material(Shader.Find("UI/Default")));
            Leaves(audioVisualiser);
            Set(screen, "menuAudioVisualiser", audioVisualiser);

            Set(screen, "popupManager", popupManager);
            Set(screen, "commonPopupsCreator", commonPopupsCreator);
            Leaves(screen);
            return screen;
        }

        private SettingsScreen BuildSettingsScreen(Transform ui, VolumeControl[] volumes)
        {
            GameObject go = Child(ui, "Settings screen", true);
            var screen = go.AddComponent<SettingsScreen>();
            Set(screen, "entryAnimation", Animated(go));
            var highlight = Child(go.transform, "Highlight controller", true).AddComponent<SettingsHighlightController>();
            Leaves(highlight);

            GameObject tabs = Child(go.transform, "Tabs", true);
            Set(screen, "tabButtonsController", tabs.AddComponent<SettingsTabButtonsController>());
            GameObject contents = Child(go.transform, "Contents", true);
            var contentController = contents.AddComponent<SettingsContentController>();
            Set(contentController, "title", LocalizedText(go.transform, "Title"));
            Set(screen, "contentController", contentController);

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

            Transform audio = Page("Audio");
            string[] volumeNames = { "master", "music", "soundEffects", "metronome" };
            for (int i = 0; i < volumes.Length; i++)
            {
                GameObject item = Child(audio, volumeNames[i] + " volume", true);
                var volume = item.AddComponent<VolumeSetting>();
                SliderSetting slider = Slider(item.transform, "Slider", highlight);
                var audioSlider = slider.gameObject.AddComponent<AudioSlider>();
                Set(audioSlider, "volumeSetting", volumes[i]);
                Set(volume, "sliderSetting", slider);
                Set(volume, "audioSlider", audioSlider);
                Set(screen, volumeNames[i] + "VolumeSetting", volume);
            }

            Transform display = Page("Display");
            Set(screen, "languageSetting", Dropdown<LocaleDropdownSetting>(display, "Language", highlight, screen));
            Set(screen, "resolutionSetting", Dropdown<ResolutionDropdownSetting>(display, "Resolution", highlight, screen));
            Set(screen, "fullScreenModeSetting", Dropdown<FullScreenModeDropdownSetting>(display, "Full screen mode", highlight, screen));
            Set(screen, "vSyncSetting", Toggle(display, "VSync", highlight));
            Set(screen, "limitFramerateSetting", Toggle(display, "Limit framerate", highlight));
            GameObject framerate = Child(display, "Max framerate", true);
            var framerateSetting = framerate.AddComponent<IntInputFieldSetting>();
            Set(framerateSetting, "inputField", framerate.AddComponent<TMP_InputField>());
            Set(framerateSetting, "canvasGroup", framerate.AddComponent<CanvasGroup>());
            Set(framerateSetting, "pointerEvents", framerate.AddComponent<PointerEvents>());
            Set(framerateSetting, "settingsHighlightController", highlight);
            Set(screen, "maxFramerateSetting", framerateSetting);
            Set(screen, "uiScaleSetting", Slider(display, "UI scale", highlight));
            Set(screen, "screenshakeIntensitySetting", Slider(display, "Screenshake intensity", highlight));

            Transform accessibility = Page("Accessibility");
            Set(screen, "useMetronomeSetting", Toggle(accessibility, "Use metronome", highlight));
            Set(screen, "flashingIntensitySetting", Slider(accessibility, "Flashing intensity", highlight));
            Set(screen, "enablePlayerFlashingSetting", Toggle(accessibility, "Enable player flashing", highlight));

            Set(screen, "hintsPanelController", Hints(go.transform));
            foreach (string name in new[] { "back", "apply", "restoreDefaults", "calibrate" })
            {
                Set(screen, name + "Btn", Button(go.transform, name));
            }
            return screen;
        }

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
            scrollRect.content = (RectTransform)content.transform;
            Set(screen, "scrollRect", scrollRect);
            Set(screen, "scrollViewEntryAnimation", Animated(scrollView));
            Set(screen, "creditsContent", Child(content.transform, "Credits", true));
            Set(screen, "playtestThanksContent", Child(content.transform, "Playtest thanks", true));
            Set(screen, "autoScrollElements", new[] { content });
            return screen;
        }

        private ChapterSelectScreen BuildChapterSelectScreen(Transform ui)
        {
            GameObject go = Child(ui, "Chapter select screen", true);
            var screen = go.AddComponent<ChapterSelectScreen>();
            Set(screen, "backgroundAnimation", Animated(Child(go.transform, "Background", true)));
            GameObject window = Child(go.transform, "Window", true);
            var slide = window.AddComponent<SlideThroughAnimation>();
            Set(slide, "rectTransform", window.transform);
            Set(screen, "windowAnimation", slide);
            GameObject layout = Child(window.transform, "Chapters", true);
            Set(screen, "chaptersLayout", layout.AddComponent<SquareSelectionLayout>());
            Set(screen, "chapterItemsPool", Pool(Item<ChapterItem>(layout.transform, "Chapter item", "nameText")));
            foreach (string name in new[] { "back", "play", "leftArrow", "rightArrow" })
            {
                Set(screen, name + "Btn", Button(window.transform, name));
            }
            return screen;
        }

        private LevelSelectScreen BuildLevelSelectScreen(Transform ui)
        {
            GameObject go = Child(ui, "Level select screen", true);
            var screen = go.AddComponent<LevelSelectScreen>();
            Set(screen, "bgAnimation", Animated(Child(go.transform, "Background", true)));
            GameObject window = Child(go.transform, "Window", true);
            Set(screen, "windowAnimation", Animated(window));
            GameObject layout = Child(window.transform, "Levels", true);
            Set(screen, "levelsLayout", layout.AddComponent<SquareSelectionLayout>());
            Set(screen, "levelItemsPool", Pool(LevelItem(layout.transform)));
            foreach (string name in new[] { "back", "play", "leftArrow", "rightArrow", "customMusic" })
            {
                Set(screen, name + "Btn", Button(window.transform, name));
            }
            Set(screen, "title", LocalizedText(window.transform, "Title"));
            // The challenge, selected song and music selection panels come with a level; this
            // scene has no levels, so they are left out.
            return screen;
        }

        private ProfileSelectScreen BuildProfileSelectScreen(Transform ui)
        {
            GameObject go = Child(ui, "Profile select screen", true);
            var screen = go.AddComponent<ProfileSelectScreen>();
            GameObject items = Child(go.transform, "Profiles", true);
            Set(screen, "itemsNavigation", items.AddComponent<ProfileItemsNavigation>());
            Set(screen, "itemsController", items.AddComponent<ProfileItemsController>());
            for (int i = 0; i < 4; i++)
            {
                Item<ProfileItem>(items.transform, $"Profile {i + 1}");
            }
            Set(screen, "backBtn", Button(go.transform, "Back"));
            Set(screen, "selectBtn", Button(go.transform, "Select"));
            Set(screen, "hintsController", Hints(go.transform));
            Set(screen, "sidewaysSlideAnimation", SidewaysSlide(go));
            return screen;
        }

        private DifficultySelectScreen BuildDifficultySelectScreen(Transform ui, PopupManager popupManager)
        {
            GameObject go = Child(ui, "Difficulty select screen", true);
            var screen = go.AddComponent<DifficultySelectScreen>();
            GameObject items = Child(go.transform, "Difficulty levels", true);
            Set(screen, "itemsNavigation", items.AddComponent<DifficultyLevelItemNavigation>());
            Set(screen, "itemsController", items.AddComponent<DifficultyLevelItemButtonsController>());
            foreach (string name in new[] { "Easy", "Normal", "Hard", "Hardcore" })
            {
                Item<DifficultyLevelItem>(items.transform, name);
            }
            Set(screen, "backBtn", Button(go.transform, "Back"));
            Set(screen, "nextBtn", Button(go.transform, "Next"));
            Set(screen, "hintsController", Hints(go.transform));
            Set(screen, "sidewaysSlideAnimation", SidewaysSlide(go));
            Set(screen, "popupManager", popupManager);
            Set(screen, "popupsCreator", commonPopupsCreator);
            return screen;
        }

        private KeychainsSelectScreen BuildKeychainsSelectScreen(Transform ui, PopupManager popupManager)
        {
            GameObject go = Child(ui, "Keychains select screen", true);
            var screen = go.AddComponent<KeychainsSelectScreen>();
            Set(screen, "gameConfig", gameConfig);
            Set(screen, "backBtn", Button(go.transform, "Back"));
            Set(screen, "nextBtn", Button(go.transform, "Next"));
            Set(screen, "hintsController", Hints(go.transform));
            Set(screen, "sidewaysSlideAnimation", SidewaysSlide(go));
            Set(screen, "levelItem", LevelItem(go.transform));

            GameObject slots = Child(go.transform, "Slots", true);
            var keychainsSlots = slots.AddComponent<KeychainsSlots>();
            Set(keychainsSlots, "slotsPool", Pool(Item<KeychainSlotItem>(slots.transform, "Slot", "keychainName")));
            Set(screen, "keychainsSlots", keychainsSlots);

            GameObject grid = Child(go.transform, "Keychains", true);
            var itemsGrid = grid.AddComponent<KeychainItemsGrid>();
            var keychainItem = Item<KeychainItem>(grid.transform, "Keychain");
            Set(keychainItem, "inputIcon", InputIcon(keychainItem.transform));
            Set(itemsGrid, "itemsPool", Pool(keychainItem));
            Set(itemsGrid, "itemsController", grid.AddComponent<KeychainItemsController>());
            Set(itemsGrid, "navigation", grid.AddComponent<KeychainItemsNavigation>());
            Set(itemsGrid, "gridLayout", grid.AddComponent<GridLayoutGroup>());
            Set(screen, "keychainItemsGrid", itemsGrid);
            Set(screen, "keychainDescription", Item<KeychainDescription>(go.transform, "Description", "title", "description"));

            Set(screen, "popupCreator", popupCreator);
            Set(screen, "popupManager", popupManager);
            Set(screen, "unappliedChangesPopupTemplate", PopupTemplate(popupManager.transform, "Unapplied changes popup"));
            Leaves(screen, "chapterName");
            return screen;
        }

        private SimpleCalibrationScreen BuildCalibrationScreen(Transform ui)
        {
            GameObject go = Child(ui, "Calibration screen", true);
            var screen = go.AddComponent<SimpleCalibrationScreen>();
            Set(screen, "entryAnimation", Animated(go));
            var highlight = Child(go.transform, "Highlight controller", true).AddComponent<SettingsHighlightController>();
            Leaves(highlight);
            GameObject sliders = Child(go.transform, "Sliders", true);
            Set(screen, "settingsNavigation", sliders.AddComponent<SettingsNavigation>());
            Set(screen, "inputCorrectionSlider", Slider(sliders.transform, "Input correction", highlight));
            Set(screen, "visualDelaySlider", Slider(sliders.transform, "Visual delay", highlight));
            foreach (string name in new[] { "registerInput", "accept", "discard" })
            {
                Set(screen, name + "Btn", Button(go.transform, name));
            }
            GameObject delays = Child(go.transform, "Input delays", true);
            var inputDelays = delays.AddComponent<InputDelaysUI>();
            Set(inputDelays, "rowsPool", Pool(Item<InputDelayRow>(delays.transform, "Row", "feedbackText")));
            Set(screen, "inputDelaysUI", inputDelays);
            Set(screen, "hintsPanelController", Hints(go.transform));
            Set(screen, "calibrationSong", Song("Calibration song", 120f));
            Leaves(screen);
            return screen;
        }

        // ---- prefab-like pieces ----

        private MenuButton MenuButton(Transform parent, string name)
        {
            GameObject go = Child(parent, name, true);
            var button = go.AddComponent<MenuButton>();
            GameObject image = Child(go.transform, "Image", true);
            Set(button, "targetImage", image.AddComponent<Image>());
            image.AddComponent<PointerEvents>();
            Set(button, "exitScreenAnim", Animated(go));
            Set(button, "exitScreenSelectedAnim", Animated(image));
            Leaves(button);
            return button;
        }

        private FloatingButton Button(Transform parent, string name)
        {
            GameObject go = Child(parent, name, true);
            var button = go.AddComponent<FloatingButton>();
            Set(button, "image", go.AddComponent<Image>());
            Set(button, "pointerEvents", go.AddComponent<PointerEvents>());
            Set(button, "buttonHover", go.AddComponent<ButtonHover>());
            Set(button, "canvasGroup", go.AddComponent<CanvasGroup>());
            LocalizedText(go.transform, "Text");
            Set(button, "inputIcon", InputIcon(go.transform));
            Leaves(button);
            return button;
        }

        private AdaptiveInputActionIcon InputIcon(Transform parent)
        {
            GameObject go = Child(parent, "Input icon", true);
            var icon = go.AddComponent<AdaptiveInputActionIcon>();
            GameObject gamepad = Child(go.transform, "Gamepad", true);
            var gamepadIcon = gamepad.AddComponent<GamepadBindingIcon>();
            Set(gamepadIcon, "image", gamepad.AddComponent<Image>());
            Set(gamepadIcon, "gamepadIcons", gamepadIcons);
            GameObject desktop = Child(go.transform, "Desktop", true);
            var desktopIcon = desktop.AddComponent<DesktopBindingIconDefault>();
            Set(desktopIcon, "image", desktop.AddComponent<Image>());
            Set(icon, "gamepadBindingIcon", gamepadIcon);
            Set(icon, "dekstopBindingIcon", desktopIcon);
            return icon;
        }

        private PopupTemplate PopupTemplate(Transform parent, string name)
        {
            GameObject go = Child(parent, name, true);
            var template = go.AddComponent<PopupTemplate>();
            Set(template, "entryAnimation", Animated(go));
            GameObject title = Child(go.transform, "Title", true);
            title.AddComponent<HorizontalLayoutGroup>();
            Set(template, "titleSection", title);
            Set(template, "titleText", LocalizedText(title.transform, "Text"));
            TextMeshProUGUI message = LocalizedText(go.transform, "Message");
            Set(template, "defaultContent", message);
            Set(template, "linkHandler", message.gameObject.AddComponent<TMProLinkHandler>());
            Leaves(template);
            return template;
        }

        private HintsPanelController Hints(Transform parent)
        {
            GameObject go = Child(parent, "Hints", true);
            var hints = go.AddComponent<HintsPanelController>();
            Set(hints, "layout", go.AddComponent<HorizontalLayoutGroup>());
            GameObject hint = Child(go.transform, "Hint", true);
            var inputHint = hint.AddComponent<InputHint>();
            TextMeshProUGUI text = LocalizedText(hint.transform, "Text");
            Set(inputHint, "text", text);
            Set(inputHint, "localizeStringEvent", text.GetComponent<LocalizeStringEvent>());
            Set(inputHint, "inputIcon", InputIcon(hint.transform));
            Set(inputHint, "contentSizeFitter", hint.AddComponent<ContentSizeFitter>());
            Set(inputHint, "layout", hint.AddComponent<HorizontalLayoutGroup>());
            Set(inputHint, "canvasGroup", hint.AddComponent<CanvasGroup>());
            Set(hints, "inputHintTemplate", inputHint);
            return hints;
        }

        private SidewaysSlideAnimationMB SidewaysSlide(GameObject go)
        {
            var slide = go.AddComponent<SidewaysSlideAnimationMB>();
            Set(slide, "rectTransform", go.transform);
            Set(slide, "canvasGroup", go.GetComponent<CanvasGroup>() ?? go.AddComponent<CanvasGroup>());
            return slide;
        }

        private SliderSetting Slider(Transform parent, string name, SettingsHighlightController highlight)
        {
            GameObject go = Child(parent, name, true);
            var setting = go.AddComponent<SliderSetting>();
            var slider = go.AddComponent<Slider>();
            Set(setting, "slider", slider);
            Set(setting, "pointerEvents", go.AddComponent<PointerEvents>());
            Set(setting, "settingsHighlightController", highlight);
            var label = Child(go.transform, "Value", true).AddComponent<SliderLabel>();
            Set(label, "slider", slider);
            Set(label, "text", label.gameObject.AddComponent<TextMeshProUGUI>());
            Set(setting, "sliderLabel", label);
            Leaves(setting);
            return setting;
        }

        private ToggleSetting Toggle(Transform parent, string name, SettingsHighlightController highlight)
        {
            GameObject go = Child(parent, name, true);
            var setting = go.AddComponent<ToggleSetting>();
            Set(setting, "toggle", go.AddComponent<Toggle>());
            Set(setting, "canvasGroup", go.AddComponent<CanvasGroup>());
            Set(setting, "pointerEvents", go.AddComponent<PointerEvents>());
            Set(setting, "settingsHighlightController", highlight);
            return setting;
        }

        private T Dropdown<T>(Transform parent, string name, SettingsHighlightController highlight, SettingsScreen screen) where T : Component
        {
            GameObject go = Child(parent, name, true);
            var setting = go.AddComponent<T>();
            var dropdown = go.AddComponent<TMP_Dropdown>();
            dropdown.captionText = Child(go.transform, "Caption", true).AddComponent<TextMeshProUGUI>();
            // The open list is a copy of a hidden template: a scroll view with one item to clone.
            GameObject template = Child(go.transform, "Template", true);
            template.AddComponent<ScrollRect>();
            GameObject item = Child(template.transform, "Item", true);
            var dropdownItem = item.AddComponent<TMP_Dropdown.DropdownItem>();
            dropdown.itemText = Child(item.transform, "Item label", true).AddComponent<TextMeshProUGUI>();
            Set(dropdownItem, "m_Text", dropdown.itemText);
            Set(dropdownItem, "m_Toggle", item.AddComponent<Toggle>());
            Set(dropdown, "m_Template", template.transform);
            Set(setting, "dropdown", dropdown);
            Set(setting, "pointerEvents", go.AddComponent<PointerEvents>());
            Set(setting, "settingsNavigation", parent.GetComponent<SettingsNavigation>());
            Set(setting, "settingsHighlightController", highlight);
            Set(setting, "settingsScreen", screen);
            return setting;
        }

        private LevelItem LevelItem(Transform parent)
        {
            var item = Item<LevelItem>(parent, "Level item", "nameText");
            var keychainIcon = Item<LevelItemKeychainIcon>(item.transform, "Keychain icon");
            Set(item, "keychainIcon", keychainIcon);
            return item;
        }

        /// <summary>
        /// A list entry or panel whose fields point at plain parts of its own.
        /// </summary>
        private T Item<T>(Transform parent, string name, params string[] localizedTexts) where T : Component
        {
            var item = Child(parent, name, true).AddComponent<T>();
            Leaves(item, localizedTexts);
            return item;
        }

        private EntryAnimation Animated(GameObject go)
        {
            var animation = go.AddComponent<EntryAnimation>();
            Set(animation, "target", go.transform);
            return animation;
        }

        /// <summary>
        /// A text filled from a localized string: the scene wires the event's update to the text.
        /// </summary>
        private static TextMeshProUGUI LocalizedText(Transform parent, string name)
        {
            GameObject go = Child(parent, name, true);
            var text = go.AddComponent<TextMeshProUGUI>();
            go.AddComponent<LocalizeStringEvent>().OnUpdateString.AddListener(value => text.text = value);
            return text;
        }

        private static FieldPool<T> Pool<T>(T template) where T : Component
        {
            var pool = new FieldPool<T>();
            Set(pool, "instanceTemplate", template);
            return pool;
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
        private static SegmentedSong Song(string name, float bpm)
        {
            var song = Asset<SegmentedSong>(name);
            const int frequency = 44100;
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

        private GameObject Canvas(string name)
        {
            GameObject go = Root(name, true);
            go.AddComponent<Canvas>();
            go.AddComponent<CanvasScaler>();
            return go;
        }

        /// <summary>
        /// A root object, kept inactive until the whole scene is built; an object that is inactive
        /// in the scene stays so.
        /// </summary>
        private GameObject Root(string name, bool ui = false, bool active = true)
        {
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.SetActive(false);
            roots.Add(go);
            if (!active)
            {
                inactiveRoots.Add(go);
            }
            return go;
        }

        private static GameObject Child(Transform parent, string name, bool ui = false)
        {
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent, false);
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
        private void Leaves(Component component, params string[] localizedTexts)
        {
            for (Type type = component.GetType(); type != null && type.Assembly == typeof(GameManager).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.GetValue(component) != null
                        || !LeafTypes.Contains(field.FieldType))
                    {
                        continue;
                    }
                    if (field.FieldType == typeof(SoundEffect))
                    {
                        field.SetValue(component, silence);
                        continue;
                    }
                    if (localizedTexts.Contains(field.Name))
                    {
                        field.SetValue(component, LocalizedText(component.transform, field.Name));
                        continue;
                    }
                    GameObject part = Child(component.transform, field.Name, true);
                    Type partType = field.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : field.FieldType;
                    field.SetValue(component, partType == typeof(GameObject) ? part : partType == typeof(RectTransform) ? part.transform : part.AddComponent(partType));
                }
            }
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
