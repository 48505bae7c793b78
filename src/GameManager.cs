/*
 * Boots the game, connects the main menu to gameplay, and creates and removes the per-run gameplay
 * objects. The Start coroutine loads in stages. It indexes chapters, prepares levels in the
 * background, waits for localization, then loads custom songs, the profile, settings and input
 * rebinds. After that it registers keychain unlock conditions and achievements, saves, and opens
 * the main menu. Starting a chapter fades the music, frees memory, and spawns a player,
 * GameplayLogic and GameplayUI, then wires them into the shared LevelsManager and LevelsPlayer;
 * returning to the menu destroys them and clears those links. Level completion marks the level,
 * unlocks the next one, raises events and saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GameplayBackgrounds;
using ValvaZa.Achievements;
using NewSaveSystem;
using ValvaZa.Tips;
using ValvaZa.CustomSongs;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utility;
using MibeNo.MovementSystems;
using MibeNo;
using Debug = UnityEngine.Debug;
using Input = UnityEngine.Input;
using Object = System.Object;

public class GameManager : MonoBehaviour 
{
    /// <summary>
    /// Raised from OnProfileLevelCompleted after SetLevelCompleted has run; the result's first-time
    /// flag is read before the level is marked completed.
    /// </summary>
    public event Action<LevelCompleteResult> OnLevelCompleted;
    public event Action OnGameplayStarted;
    public event Action OnGameplayFinished;
    /// <summary>
    /// Raised by SetLevelCompleted only when the following level was still locked.
    /// </summary>
    public event Action<Level> OnLevelUnlocked;
    public event Action OnKeychainSlotUnlocked;

    [SerializeField] private MainMenu mainMenu;
    [SerializeField] private Player player;
    [SerializeField] private SegmentedSong mainMenuSong;
    [SerializeField] private SegmentedSong casualLevelsSong;
    [SerializeField] private SegmentedSong segmentedGameplaySong;
    [SerializeField] private RythmContext rythmContext;
    [SerializeField] private GameplayLogic gameplayLogicPrefab;
    [SerializeField] private GameplayUI gameplayUIPrefab;
    [SerializeField] private SteamManager steamManager;
    [SerializeField] private GameConfig gameConfig;
    [SerializeField] private IntroController introController;
    [SerializeField] private RhythmCalibrationRoom rhythmCalibrationRoom;
    [SerializeField] private DefaultLevelsData defaultLevelsData;
    [SerializeField] private BackgroundController backgroundController;
    [SerializeField] private LevelsThumbnailsManager levelsThumbnailsManager;
    [SerializeField] private SongsListView customSongsListView;
    [SerializeField] private TipsDefinitions tipsDefinitions;
    [SerializeField] private TipsProvider tipsProvider;
    [SerializeField] private LevelsManager levelsManager;
    [SerializeField] private LevelsPlayer levelsPlayer;
    [SerializeField] private CommonScenarioUtility commonScenarioUtility;
    
    [SerializeField] private Transform mainChaptersParent;
    [SerializeField] private Chapter streetsChapter;
    /// <summary>
    /// Both arrays are filled in Start; the order of allChapters sets each Chapter.Index, which the
    /// keychain slot checks compare against GameConfig.SlotsUnlockChaptersIndices.
    /// </summary>
    private Chapter[] mainChapters;
    private Chapter[] allChapters;
    [SerializeField] private Chapter testChapter;

    /// <summary>
    /// Start preloads these string tables for the selected locale and blocks on the operation
    /// before showing the photosensitivity warning.
    /// </summary>
    [SerializeField, NaughtyAttributes.ReadOnly] private string[] tablesNamesToPreload;

    /// <summary>
    /// These three are null outside a run: SpawnGameplay sets them and DespawnGameplay destroys and
    /// clears them.
    /// </summary>
    private GameplayLogic spawnedGameplayLogic;
    private GameplayUI spawnedGameplayUI;
    private Player playerInstance;
    /// <summary>
    /// Passed to the thumbnails manager in Awake and filled by the editor-only GenerateLevelIDs
    /// button.
    /// </summary>
    [SerializeField] private LevelIDsTracker levelIDsTracker = new LevelIDsTracker();

    /// <summary>
    /// Set in Awake, so it is unavailable to code running before this component wakes.
    /// </summary>
    public static GameManager Instance { get; private set; }
    public RythmContext RhythmContext => rythmContext;
    public LevelsManager LevelsManager => levelsManager;
    public LevelsPlayer LevelsPlayer => levelsPlayer;
    public GameAchievements Achievements => gameAchievements;
    public GameConfig GameConfig => gameConfig;
    public CustomSongsManager CustomSongsManager => customSongsManager;
    public IReadOnlyList<Chapter> Chapters => allChapters;
    public Chapter StreetsChapter => streetsChapter;

    public ChallengeHandler ChallengeHandler { get; } = new ChallengeHandler();
    public RhythmCalibrationRoom RhythmCalibrationRoom => rhythmCalibrationRoom;

    /// <summary>
    /// Built in Start from the callback returned by gameAchievements.Subscribe and handed to every
    /// GameplayLogic in SpawnGameplay; it is null until Start reaches that step.
    /// </summary>
    private Action<GameplayEventsTracker> subscribeToGameplayEvents;

    [SerializeField] private GameSaveSystem gameSaveSystem;
    [SerializeField] private SettingsSaveSystem settingsSaveSystem;
    private GameAchievements gameAchievements = new GameAchievements();
    private CustomSongsManager customSongsManager = new CustomSongsManager();

    public DefaultLevelsData DefaultLevelsData => defaultLevelsData;
    public BackgroundController BackgroundController => backgroundController;
    public LevelIDsTracker LevelIDsTracker => levelIDsTracker;
    public LevelsThumbnailsManager LevelsThumbnailsManager => levelsThumbnailsManager;
    public SettingsSet SettingsSet => settingsSaveSystem.SettingsSet;
    public SegmentedSong CasualLevelsSong => casualLevelsSong;
    public Player PlayerTemplate => player;
    public CommonScenarioUtility CommonScenarioUtility => commonScenarioUtility;
    public TipsProvider TipsProvider => tipsProvider;
    /// <summary>
    /// Raised at the end of SaveGameData; achievements subscribe to it through the ActionReference
    /// created in Start.
    /// </summary>
    private event Action OnGameSaved;
    /// <summary>
    /// Each spawned GameplayManager's OnLevelCompleted is forwarded here, and Start attaches
    /// OnProfileLevelCompleted.
    /// </summary>
    private event Action<Level> onGameplayLevelCompleted;

    /// <summary>
    /// PlayerPrefs keys; input rebinds use the literal key "bindings_overrides" in Start and
    /// SaveGameData instead.
    /// </summary>
    private string CurrentPlayerProfilePrefsKey => "CurrentPlayerProfile";
    private string RegisteredCustomSongsPrefsKey => "RegisteredCustomSongs";
    
    private void OnValidate()
    {
    }

    /// <summary>
    /// Searches inactive children as well and drops the test chapter, so hierarchy order under
    /// mainChaptersParent decides chapter order.
    /// </summary>
    public Chapter[] GetAllChapters()
    {
        return mainChaptersParent.GetComponentsInChildren<Chapter>(true).Except(new[] {testChapter}).ToArray();
    }

    /// <summary>
    /// Wires menu actions only; all loading is left to the Start coroutine.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        Debug.Log($"Game started time: {DateTime.Now}");
        levelsThumbnailsManager.Init(levelIDsTracker);

        mainMenu.OnLevelPicked += level =>
        {
            StartMainScenario(level);
        };
        mainMenu.OnStartDemo += StartDemo;
        mainMenu.OnStartNewGame += StartNewGame;
        mainMenu.OnExit += ExitApplication;

        // The scene player is only a template that SpawnGameplay clones, so it stays hidden.
        player.gameObject.SetActive(false);
    }

    private IEnumerator Start()
    {
        // Turning the template on and off once runs its first-activation callbacks before any
        // clone is made.
        player.gameObject.SetActive(true);
        player.gameObject.SetActive(false);

        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;

        // Chapters are activated and numbered 0, 1, 2… in array order.
        allChapters = GetAllChapters();
        mainChapters = allChapters.Except(testChapter).ToArray();
        for (int i = 0; i < allChapters.Length; i++)
        {
            allChapters[i].gameObject.SetActive(true);
            allChapters[i].Index = i;
        }

        rhythmCalibrationRoom.gameObject.SetActive(false);

        // The screen stays covered for the whole load and is uncovered only just before the menu
        // appears.
        Singleton<ScreenTransitionsManager>.GetInstance().ShowCovered();
    
        yield return null;
        yield return null;
        yield return null;
        yield return null;

        // Duplicate keychain IDs are only logged; startup continues.
        if (gameConfig.Keychains.DistinctBy(x => x.ID).Count() != gameConfig.Keychains.Length)
        {
            UnityEngine.Debug.LogError("GameConfig contains keychains with duplicateIDs!");
        }

        var stopwatch = Stopwatch.StartNew();
        Log("Stopwatch start");

        // levelsInList covers all chapters and mainLevels only the main ones, which LevelsManager
        // keeps as its level list. Preparation also includes the test chapter's levels when it is
        // set, and it runs as a separate coroutine while loading continues, until it is awaited
        // further down.
        var levelsInList = allChapters.SelectMany(x => x.GetLevels()).ToList();
        var mainLevels = mainChapters.SelectMany(x => x.GetLevels()).ToList();
        levelsManager.SetLevels(mainLevels);

        var prepareLevelsOp = levelsManager.PrepareLevels(testChapter != null ? levelsInList.Concat(testChapter.GetLevels()) : levelsInList);
        prepareLevelsOp.OnCompleted += () => Log("Levels prepared");
        StartCoroutine(prepareLevelsOp.Perfrom());

        yield return LocalizationSettings.InitializationOperation;
        Log("Localization init finished");
        
        // Custom songs are loaded before the profile because LoadProfile passes customSongsManager
        // on to the profile loader.
        customSongsManager.LoadFromJson(PlayerPrefs.GetString(RegisteredCustomSongsPrefsKey));
        // PlayerPrefs.GetInt returns 0 when the key is missing, so a first launch loads profile 0.
        LoadProfile(PlayerPrefs.GetInt(CurrentPlayerProfilePrefsKey));

        settingsSaveSystem.Init();
        settingsSaveSystem.Load();

        // load player input rebinds after setting up gameplay, 
        // this way default values are loaded form prefs, and then overriden by rebind overrides from prefs 
        Singleton<InputManager>.GetInstance().InputMaster.LoadBindingOverridesFromJson(PlayerPrefs.GetString("bindings_overrides"));
        Singleton<InputManager>.GetInstance().NotifyRebind();
        Log("Game data loaded");

        // WaitForCompletion blocks this frame until the listed tables are loaded.
        var preloadTablesOp = LocalizationSettings.StringDatabase.PreloadTables(tablesNamesToPreload.Select(x => (TableReference) x).ToList(),
            LocalizationSettings.SelectedLocale);
        preloadTablesOp.WaitForCompletion();
        yield return null;

        // The warning stays up for 2.5 seconds or until input arrives, whichever comes first.
        introController.ShowPhotosensitivityWarning();
        yield return introController.WaitForDurationOrUntilInput(2.5f);
        introController.HidePhotosensitivityWarning();

        // Everything below reads level data such as thumbnails and keychains, so it waits for
        // preparation to finish.
        yield return new WaitUntil(() => prepareLevelsOp.Completed);

        // Only the table list is awaited; the preloads for the project and selected locales are
        // started without waiting.
        var allTables = LocalizationSettings.StringDatabase.GetAllTables().WaitForCompletion();
        // preload selected and project locale
        LocalizationSettings.StringDatabase.PreloadTables(allTables.Select(x => (TableReference) x.TableCollectionName).ToList(),
            LocalizationSettings.ProjectLocale);
        LocalizationSettings.StringDatabase.PreloadTables(allTables.Select(x => (TableReference) x.TableCollectionName).ToList(),
            LocalizationSettings.SelectedLocale);

        // ActionReference gives achievements add and remove access to the private OnGameSaved
        // event.
        gameAchievements.Setup(new ActionReference(x => OnGameSaved += x, x => OnGameSaved -= x));
        // A chapter without a thumbnail borrows one from the level at
        // IndexOfLevelUsedForThumbnailGeneration; an out-of-range index gives null through
        // ElementAtOrDefault and ?. . The transition level is the chapter's first non-casual
        // level, or null if every level is casual.
        for (var i = 0; i < allChapters.Length; i++)
        {
            var chapter = allChapters[i];
            if (chapter.Thumbnail == null)
            {
                chapter.SetThumbnail(chapter.GetLevels().ElementAtOrDefault(chapter.IndexOfLevelUsedForThumbnailGeneration)
                    ?.Thumbnail);
            }
            chapter.ChapterTransitionLevel = chapter.GetLevels().FirstOrDefault(x => x is not CasualLevel);
        }

        // A keychain may belong to one level only. The first level in levelsInList order registers
        // it, and later levels that name the same keychain are logged and skipped.
        var levelsWithKeychain = new HashSet<Keychain>();
        foreach (var level in levelsInList)
        {
            if (level is DefaultLevel defaultLevel && defaultLevel.KeychainToUnlock != null)
            {
                if (levelsWithKeychain.Contains(defaultLevel.KeychainToUnlock))
                {
                    Debug.LogError($"One keychain ({defaultLevel.KeychainToUnlock.name}) cant be assigned to more than one level", defaultLevel.KeychainToUnlock);
                }
                else
                {
                    defaultLevel.KeychainUnlockCondition.GameStartRegisterUnlockCondition(defaultLevel.KeychainToUnlock, level,
                        ChallengeHandler);
                    defaultLevel.KeychainToUnlock.SetUnlockCondition(defaultLevel.KeychainUnlockCondition);
                    levelsWithKeychain.Add(defaultLevel.KeychainToUnlock);
                }
            }
        }
        
        // Runs after unlock conditions are registered, with the same level list.
        gameConfig.OrderKeychains(levelsInList);
        
        // Two completion paths exist. The LevelsPlayer path also restarts the tracker's stats, and
        // the GameplayManager path arrives through onGameplayLevelCompleted.
        levelsPlayer.OnLevelFinishedEvent += OnStatsLevelCompleted;
        onGameplayLevelCompleted += OnProfileLevelCompleted;

        Log("Before main menu start");
        Singleton<ScreenTransitionsManager>.GetInstance().ShowCovered();
        
        // Steam Input is set up only when Steam is running; UseAdequateInputSystem checks again
        // every frame from Update.
        if (SteamManager.Initialized)
        {
            Steamworks.SteamInput.Init(true);
            Steamworks.SteamInput.RunFrame();
        }
        
        UseAdequateInputSystem();

        // The returned callback is added to subscribeToGameplayEvents, so each gameplay instance
        // spawned from now on passes it to its GameplayLogic.
        gameAchievements.Subscribe(allChapters, levelsPlayer, levelsManager, GameConfig.Keychains, out var onLevelGameplayStart);
        subscribeToGameplayEvents += onLevelGameplayStart;

        // Writes the freshly loaded state back; achievements are already subscribed to OnGameSaved
        // at this point.
        SaveGameData();
        
        yield return null;
        Singleton<ScreenTransitionsManager>.GetInstance().ShowUncovered();
        SwordCutTransition.Instance.Perform();
        mainMenu.Init(rythmContext, allChapters);

        StartMainMenu();

        // Runs after the menu is shown; stats are requested only once Steam reports initialized,
        // so the coroutine keeps waiting if that never happens.
        yield return new WaitUntil(() => SteamManager.Initialized);
        Steamworks.SteamUserStats.RequestCurrentStats();

        void Log(string label)
        {
            Debug.Log($"Stopwatch time: {stopwatch.Elapsed.TotalSeconds:0.000}s - {label}");
        }

        // The reset comes after OnProfileLevelCompleted has copied LevelStats into the result, so
        // the event still sees the finished level's stats.
        void OnStatsLevelCompleted(Level level)
        {
            OnProfileLevelCompleted(level);
            spawnedGameplayLogic.GameplayEventsTracker.RestartStats();
        }

        void OnProfileLevelCompleted(Level level)
        {
            // Must be read before SetLevelCompleted sets Completed to true.
            var firstTimeComplete = level.Completed == false;
            SetLevelCompleted(level);
            var levelResult = new LevelCompleteResult(level, firstTimeComplete, spawnedGameplayLogic.GameplayEventsTracker.LevelStats);
            OnLevelCompleted?.Invoke(levelResult);
            SaveGameData();
        }
    }

    /// <summary>
    /// Finds the next level in the flat order of all chapters. For example, finishing a chapter's
    /// last level unlocks the first level of the next chapter, which may also open a keychain slot.
    /// An already unlocked next level raises no events. When no next level is found, the profile is
    /// marked as having beaten the game.
    /// </summary>
    public void SetLevelCompleted(Level level)
    {
        level.SetCompleted(true);
        var nextLevel = allChapters.SelectMany(x => x.GetLevels()).ToArray().GetNextItem(level);
        if (nextLevel)
        {
            if (nextLevel.Unlocked == false)
            {
                nextLevel.Unlocked = true;
                OnLevelUnlocked?.Invoke(nextLevel);
                if (DoesLevelUnlockKeychainSlot(nextLevel))
                {
                    OnKeychainSlotUnlocked?.Invoke();
                }
            }
        }
        else
        {
            PlayerProfileManager.CurrentPlayerProfile.MarkGameBeaten();
        }
    }

    /// <summary>
    /// Returns false for indices outside SlotsUnlockChaptersIndices. Otherwise it compares the
    /// slot's required chapter with the chapter of the last unlocked main level. For example, with
    /// indices {1, 3} and the last unlocked level in chapter 2, slot 0 is open and slot 1 is not.
    /// </summary>
    public bool IsKeychainSlotUnlocked(int slotIndex)
    {
        if (slotIndex < 0 || slotIndex >= gameConfig.SlotsUnlockChaptersIndices.Length)
        {
            return false;
        }

        var lastUnlockedLevel = levelsManager.Levels.Last(x => x.Unlocked);
        var lastUnlockedChapter = lastUnlockedLevel.Chapter;
        
        return gameConfig.SlotsUnlockChaptersIndices[slotIndex] <= lastUnlockedChapter.Index;
    }

    /// <summary>
    /// True only for a chapter's first level when that chapter's index is listed as a slot and the
    /// slot's position is below the difficulty's slot count. For example, with indices {1, 3} and
    /// one available slot, chapter 3's first level finds slotIndex 1, which is not below 1, so it
    /// returns false.
    /// </summary>
    public bool DoesLevelUnlockKeychainSlot(Level level)
    {
        var chaptersLevels = level.Chapter.GetLevels();
        var isFirstLevel = chaptersLevels.First() == level;
        var slotIndex = gameConfig.SlotsUnlockChaptersIndices.ToList().FindIndex(x => x == level.Chapter.Index);
        var availableSlots = gameConfig.AvailableKeychainSlots.GetValue(PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.DifficultyLevel);
        return isFirstLevel && slotIndex != -1 && slotIndex < availableSlots;
    }

    /// <summary>
    /// Rebuilds the chapter list from the hierarchy on each call. It is true once any unlocked
    /// DefaultLevel has a keychain that is unlocked or can be unlocked.
    /// </summary>
    public bool IsKeychainsMechanicAvailable()
    {
        return GetAllChapters().Any(chapter => chapter.GetLevels()
            .Any(x => x is DefaultLevel {Unlocked: true} defaultLevel && defaultLevel.KeychainToUnlock != null
                      && (defaultLevel.KeychainToUnlock.CanBeUnlocked || defaultLevel.KeychainToUnlock.Unlocked)));
    }
    
    /// <summary>
    /// Counts connected Steam controllers into a buffer sized to Steam's maximum; any connected
    /// controller switches to hybrid Steam input, otherwise Unity input is used.
    /// </summary>
    private void UseAdequateInputSystem()
    {
        if (SteamManager.Initialized && Steamworks.SteamInput.GetConnectedControllers(new Steamworks.InputHandle_t[Steamworks.Constants.STEAM_INPUT_MAX_COUNT]) > 0)
        {
            Singleton<InputManager>.GetInstance().SwitchToSteamHybridInput();
        }
        else
        {
            Singleton<InputManager>.GetInstance().SwitchToUnityInput();
        }
    }
    
    /// <summary>
    /// Input selection is re-evaluated every frame, so plugging in a controller switches systems
    /// while the game runs.
    /// </summary>
    private void Update()
    {
        UseAdequateInputSystem();
        // The debug test chapter can start only when no gameplay is spawned.
        if (MibeNo.Debugging.DebugSettings.DebugEnabled() && Input.GetKeyDown(KeyCode.T) && spawnedGameplayLogic == false)
        {
            StartCoroutine(StartChapterCoro(testChapter));
        }
    }

    /// <summary>
    /// Editor-only button that gives IDs to every Level under every chapter, inactive ones
    /// included.
    /// </summary>
    [NaughtyAttributes.Button(null, NaughtyAttributes.EButtonEnableMode.Editor)]
    public void GenerateLevelIDs()
    {
        var levels = GetAllChapters().SelectMany(x => x.GetComponentsInChildren<Level>(true));
        levelIDsTracker.GenerateIDs(levels);
    }

    /// <summary>
    /// Reports the demo start, then follows the same path as a new game.
    /// </summary>
    public void StartDemo(DifficultyLevel difficultyLevel)
    {
        Analytics.NotifyDemoStarted();
        StartNewGame(difficultyLevel);
    }

    /// <summary>
    /// The beaten flag is captured before the clean reload wipes the profile and is restored
    /// afterwards, so it survives a new playthrough. The run always begins at the first chapter.
    /// </summary>
    public void StartNewGame(DifficultyLevel difficultyLevel)
    {
        var beatenGame = PlayerProfileManager.CurrentPlayerProfile.BeatenGame;
        LoadProfile(PlayerProfileManager.CurrentProfileIndex, true);
        if (beatenGame)
        {
            PlayerProfileManager.CurrentPlayerProfile.MarkGameBeaten();
        }
        PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.MarkStarted();
        PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.SetDifficultyLevel(difficultyLevel);

        StartCoroutine(StartChapterCoro(allChapters[0]));
    }

    /// <summary>
    /// Plays the first chapter that contains the level, starting at that level's position within
    /// the chapter.
    /// </summary>
    public void StartMainScenario(Level level)
    {
        var chapter = allChapters.First(x => x.GetLevels().Contains(level));
        var index = chapter.GetLevels().ToList().IndexOf(level);
        StartCoroutine(StartChapterCoro(chapter, index));
    }

    /// <summary>
    /// Sequence: fade music, wait for the screen transition, free memory, spawn gameplay,
    /// optionally install a custom song, announce the start and wait the player buffer, then hide
    /// the menu and start the levels.
    /// </summary>
    private IEnumerator StartChapterCoro(Chapter chapter, int startLevel = 0)
    {
        rythmContext.MusicController.FadeOut(1f);

        var levelToPlay = chapter.GetLevels()[startLevel];
        // The test chapter plays alone; every other chapter plays within the main chapter list.
        var includedChapters = chapter == testChapter ? new[] {testChapter} : mainChapters;
        
        var selectedCustomSong = PlayerProfileManager.CurrentPlayerProfile.CustomSong;
        // A selected custom song is used only for levels that are already completed.
        var customSongPlanned = levelToPlay.Completed && selectedCustomSong != null;

        bool transitionFinished = false;
        Singleton<ScreenTransitionsManager>.GetInstance().TransitionOut(() => transitionFinished = true);
        rythmContext.MusicController.SetMusicMode(MusicMode.Idle);
        yield return new WaitUntil(() => transitionFinished);
        
        // Memory held by custom songs is cleared except for the currently selected one.
        customSongsManager.ClearMemory(new CustomSongData[] { selectedCustomSong?.CustomSong }); // dont need to keep this in memory, it is just the same song list, song without file attached
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized, false, true);
        // The collection is requested without blocking, so one frame is yielded before spawning.
        yield return null; // give some time for gc to actually finish

        SpawnGameplay(includedChapters, levelToPlay);

        // A user song is turned into a runtime SegmentedSong whose segments all use Medium
        // intensity and play in fixed order. If CreateBpmLimitedClip returns null, SetCustomSong
        // is not called. A built-in choice is passed through directly.
        if (customSongPlanned)
        {
            if (selectedCustomSong.CustomSong != null)
            {
                var song = ScriptableObject.CreateInstance<SegmentedSong>();
                
                var clip = selectedCustomSong.CustomSong.CreateBpmLimitedClip(out var clipSamples, out var bpm, out var beatsOffset);
                if (clip != null)
                {
                    var splitter = new ClipSplitter();
                    var splitSegments = splitter.Split(clip, clipSamples, bpm, 8f);
                    var beatOffset = BeatSystem.DenormalizeBeatOffset(beatsOffset, bpm);
                
                    song.Init(bpm, beatOffset, null, splitSegments.Select(x => new SegmentedSong.Segment(x, MusicIntensity.Medium)).ToArray());
                    song.PlayMode = SegmentedSongPlayMode.ForceOrdered;
                    spawnedGameplayLogic.MusicDirector.SetCustomSong(song);
                }
            }
            else
            {
                spawnedGameplayLogic.MusicDirector.SetCustomSong(selectedCustomSong.BuiltInSong);
            }
            
            // Both branches give the level the same lead time, MaxTimeBuffer plus 0.05 s, and wait
            // for it before levels start.
            levelToPlay.NotifyChapterStartSoon(SegmentsPlayer.MaxTimeBuffer + 0.05f);
            yield return new WaitForSeconds(SegmentsPlayer.MaxTimeBuffer + 0.05f);
        }
        else
        {
            levelToPlay.NotifyChapterStartSoon(SegmentsPlayer.MaxTimeBuffer + 0.05f);
            yield return new WaitForSeconds(SegmentsPlayer.MaxTimeBuffer + 0.05f);
        }

        mainMenu.HideInstant();
        mainMenu.gameObject.SetActive(false);
        spawnedGameplayLogic.GameplayManager.StartLevels(includedChapters, levelToPlay);
        OnGameplayStarted?.Invoke();
    }

    public void StartMainMenu()
    {
        // The default menu entry uses a one-second music fade.
        StartMainMenu(1f);
    }

    public void SetMainMenuActive()
    {
        mainMenu.gameObject.SetActive(true);
    }

    /// <summary>
    /// DespawnGameplay checks each instance for null, so this also works at boot when nothing has
    /// been spawned.
    /// </summary>
    public void StartMainMenu(float musicFadeDuration)
    {
        Singleton<ScreenTransitionsManager>.GetInstance().TransitionIn();
        mainMenu.gameObject.SetActive(true);
        mainMenu.Show();
        player.gameObject.SetActive(false);
        rythmContext.MusicController.PlaySegmentedSong(mainMenuSong, false, new FadeableSegmentedSongPlayer.SongStartConfig {FadeConfig = new FadeableSegmentedSongPlayer.FadeConfig
        {
            Duration = musicFadeDuration
        }});
        DespawnGameplay();
    }

    public void StartMainMenuAfterCompletingTheGame()
    {
        StartCoroutine(StartMainMenuAfterCompletingTheGameCoro());
    }

    /// <summary>
    /// Gameplay is removed and the menu enabled first; one frame later the menu song is scheduled
    /// 0.2 s after the frame's DSP start with a 0.3 s fade. The sword-cut transition then opens the
    /// normal menu with a 0.5 s fade and the credits screen.
    /// </summary>
    private IEnumerator StartMainMenuAfterCompletingTheGameCoro()
    {
        DespawnGameplay();
        SetMainMenuActive();

        yield return null;
        
        rythmContext.MusicController.PlaySegmentedSong(mainMenuSong, false, new FadeableSegmentedSongPlayer.SongStartConfig()
        {
            StartDspTime = SmoothDSP.ValueOnFrameStart + 0.2f,
            FadeConfig = new FadeableSegmentedSongPlayer.FadeConfig()
            {
                Duration = 0.3f
            }
        });
        
        SwordCutTransition.Instance.Perform(0.25f, () =>
        {
            StartMainMenu(0.5f);
            Singleton<ScreenTransitionsManager>.GetInstance().ShowUncovered();
            // Since this is always false, the credits always receive the callback that shows the
            // game-completed popup.
            var displayedFromCredits = false;
            mainMenu.OpenCreditsScreen(true, true, displayedFromCredits ? null : () => mainMenu.ShowGameCompletedPopup(), displayedFromCredits);
        });
    }

    public void ExitApplication()
    {
        Debug.Log("Exit application");
        Application.Quit();
    }

    /// <summary>
    /// Writes custom songs, the profile, settings, rebinds and the current profile index, flushes
    /// PlayerPrefs to disk, and only then raises OnGameSaved.
    /// </summary>
    public void SaveGameData()
    {
        PlayerPrefs.SetString(RegisteredCustomSongsPrefsKey, customSongsManager.SaveAsJson());
        
        PlayerProfileManager.SaveProfile(gameSaveSystem, allChapters, gameConfig);
        settingsSaveSystem.Save();
        
        // save input rebinds
        PlayerPrefs.SetString("bindings_overrides", Singleton<InputManager>.GetInstance().InputMaster.SaveBindingOverridesAsJson());
        PlayerPrefs.SetInt(CurrentPlayerProfilePrefsKey, PlayerProfileManager.CurrentProfileIndex);
        PlayerPrefs.Save();

        OnGameSaved?.Invoke();
    }

    /// <summary>
    /// Built-in songs found in the song list view are handed to the profile loader; clean is passed
    /// through for a fresh profile, as StartNewGame does.
    /// </summary>
    public void LoadProfile(int profileIndex, bool clean = false)
    {
        var builtSongsToPreload = customSongsListView.FindDefinedBuiltInSongs();
        PlayerProfileManager.LoadProfile(profileIndex, gameSaveSystem, allChapters, gameConfig, customSongsManager,
            builtSongsToPreload.ToList(), clean);
    }

    public NewSaveSystem.GameSaveData GetProfileSaveData(int profileIndex)
    {
        return gameSaveSystem.Load(profileIndex, false);
    }

    /// <summary>
    /// Reads profile slots 0 to 3; the count of four is fixed here.
    /// </summary>
    public NewSaveSystem.GameSaveData[] GetProfilesSaveDatas()
    {
        return Enumerable.Range(0, 4).Select(x => gameSaveSystem.Load(x, false)).ToArray();
    }

    /// <summary>
    /// The player clone goes under the template's parent, and its health comes from
    /// GlobalSettings.DifficultyLevel. GameplayLogic is initialized before its managers are given
    /// to LevelsManager and LevelsPlayer, and the UI exists before the GameplayManager setters
    /// receive it. The player starts disabled, with the profile's selected keychains applied.
    /// </summary>
    private void SpawnGameplay(Chapter[] chapters, Level startLevel)
    {
        playerInstance = Instantiate(player, player.transform.parent);
        playerInstance.gameObject.SetActive(true);
        var maxHealth = gameConfig.PlayerMaxHealth.GetValue(GlobalSettings.DifficultyLevel);
        playerInstance.Entity.SetMaxHealth(maxHealth);

        spawnedGameplayLogic = Instantiate(gameplayLogicPrefab);
        spawnedGameplayLogic.Initialize(playerInstance, rythmContext, levelsManager, levelsPlayer, subscribeToGameplayEvents);

        levelsManager.SetDependencies(spawnedGameplayLogic.CombatManager, spawnedGameplayLogic.EnemySpawner, spawnedGameplayLogic.GameplayManager);
        levelsPlayer.SetDependencies(spawnedGameplayLogic.CombatManager, spawnedGameplayLogic.EnemySpawner, spawnedGameplayLogic.GameplayManager);

        spawnedGameplayUI = Instantiate(gameplayUIPrefab);
        spawnedGameplayUI.Initialize(playerInstance, rythmContext);

        // These handlers are attached to the new GameplayManager and go away with it when it is
        // destroyed.
        spawnedGameplayLogic.GameplayManager.OnExitToMenu += StartMainMenu;
        spawnedGameplayLogic.GameplayManager.OnExitToDesktop += ExitApplication;
        spawnedGameplayLogic.GameplayManager.OnGameCompleted += StartMainMenuAfterCompletingTheGame;

        spawnedGameplayLogic.GameplayManager.SetGameplayMenu(spawnedGameplayUI.GameplayMenu);
        spawnedGameplayLogic.GameplayManager.SetGameplayUI(spawnedGameplayUI);
        spawnedGameplayLogic.GameplayManager.SetRhythmContext(rythmContext);
        spawnedGameplayLogic.GameplayManager.SetLevelsPlayer(levelsPlayer);
        spawnedGameplayLogic.GameplayManager.OnLevelCompleted += level => onGameplayLevelCompleted?.Invoke(level);
        spawnedGameplayLogic.DialogueManager.SetDialogueUI(new ContextualDialogueUI(spawnedGameplayUI.DialogueUI, spawnedGameplayUI.GameplayUIController));

        playerInstance.ActionsController.SetInputsDispatcher(spawnedGameplayLogic.GameplayManager.InputsDispatcher,
            spawnedGameplayLogic.GameplayManager.InputsDispatcher);
        commonScenarioUtility.DisablePlayer(playerInstance);

        spawnedGameplayLogic.GameplayManager.SetKeychains(PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.SelectedKeychains);
    }

    /// <summary>
    /// Each object is deactivated before Destroy because Unity destroys it only at the end of the
    /// frame. LevelsManager and LevelsPlayer lose their links even when nothing was spawned.
    /// OnGameplayFinished is raised only when a GameplayLogic existed.
    /// </summary>
    private void DespawnGameplay()
    {
        if (playerInstance != null)
        {
            playerInstance.gameObject.SetActive(false);
            Destroy(playerInstance.gameObject);
            playerInstance = null;
        }

        levelsManager.SetDependencies(null, null, null);
        levelsPlayer.SetDependencies(null, null, null);

        if (spawnedGameplayUI != null)
        {
            spawnedGameplayUI.gameObject.SetActive(false);
            Destroy(spawnedGameplayUI.gameObject);
            spawnedGameplayUI = null;
        }

        if (spawnedGameplayLogic != null)
        {
            spawnedGameplayLogic.Close();
            spawnedGameplayLogic.gameObject.SetActive(false);
            Destroy(spawnedGameplayLogic.gameObject);
            spawnedGameplayLogic = null;
            
            OnGameplayFinished?.Invoke();
        }
    }

    /// <summary>
    /// Read-only data passed with OnLevelCompleted: the level, whether this was its first
    /// completion, and the stats taken from the gameplay tracker.
    /// </summary>
    public class LevelCompleteResult
    {
        public Level Level { get; }
        public bool FirstTimeCompleted { get; }
        public LevelStats Stats { get; }

        public LevelCompleteResult(Level level, bool firstTimeCompleted, LevelStats stats)
        {
            this.Level = level;
            this.FirstTimeCompleted = firstTimeCompleted;
            Stats = stats;
        }
    }
}
