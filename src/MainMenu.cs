/*
 * Coordinates the main menu's screens on one shared ScreenManager and InputsDispatcher. Awake
 * creates the dispatcher and wires each title screen choice to its follow-up screen. Init must
 * then supply the chapters, which Continue and level select read. Every level pick passes through
 * TransitionToLevel, which may add a keychain selection step before raising OnLevelPicked. The
 * shown flag gates cursor updates and the per-frame menu action activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using MibeNo.UI.Animations;
using MibeNo.UI.ScreensManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using MibeNo.UI;

public class MainMenu : MonoBehaviour
{
	[SerializeField] private TitleScreen titleScreen = default;
	[SerializeField] private ProfileSelectScreen profileSelectScreen = default;
	[SerializeField] private SettingsScreen settingsScreen = default;
	[SerializeField] private ChapterSelectScreen chapterSelectScreen = default;
	[SerializeField] private LevelSelectScreen levelSelectScreen = default;
	[SerializeField] private CreditsScreen creditsScreen = default;
	[SerializeField] private DifficultySelectScreen difficultySelectScreen = default;
	[SerializeField] private KeychainsSelectScreen keychainsSelectScreen = default;
	[SerializeField] private SimpleCalibrationScreen simpleCalibrationScreen = default;

	[SerializeField] private EntryAnimation backgroundAnim = default;
	[SerializeField] private LatencySettings userLatencySettings = default;
	[SerializeField] private RythmContext rhythmContext = default;

	[SerializeField] private GameObject background = default;
	[SerializeField] private CommonPopupsCreator commonPopupsCreator = default;
	[SerializeField] private PopupManager popupManager = default;

	public Action<Level> OnLevelPicked { get; set; }
	public Action<DifficultyLevel> OnStartDemo { get; set; }
	/// <summary>
	/// Unlike the other callbacks this is an event, so outside code can only subscribe to it. It is
	/// null-checked before it is invoked.
	/// </summary>
	public event Action<DifficultyLevel> OnStartNewGame;
	public Action OnExit { get; set; }

	private ScreenManager screenManager = new();
	private IReadOnlyList<Chapter> chapters;
	private InputsDispatcher inputsDispatcher;
	private InputMaster inputMaster;
	private bool shown;

	private void Awake()
	{
		inputsDispatcher = new();

		bool isDemo = false;

		inputMaster = new InputMaster();
		// New game and demo follow the same flow: pick a difficulty, close the difficulty screen
		// to the left, clear the whole stack, then raise the matching callback.
		titleScreen.OnNewGameSelected += () => {
			difficultySelectScreen.OpenUsingScreenManager(screenManager, inputsDispatcher, difficultyLevel => {
				difficultySelectScreen.CloseToLeft();
				screenManager.ForceCloseAll();
				OnStartNewGame?.Invoke(difficultyLevel);
			});
		};
		titleScreen.OnLevelSelectSelected += () =>
		{
			// Passes a copy of the chapter list. A chapter pick opens level select, and a level
			// pick hides it and continues through TransitionToLevel.
			chapterSelectScreen.Show(screenManager, inputsDispatcher, new List<Chapter>(chapters), chapter =>
			{
				levelSelectScreen.Open(screenManager, inputsDispatcher, chapter, level =>
				{
					levelSelectScreen.Hide();
					TransitionToLevel(level);
				});
			}, isDemo);
		};
		titleScreen.OnContinueSelected += () =>
		{
			// Picks the last level, across all chapters in order, that is unlocked and sits in an
			// unlocked, playable chapter. LINQ's Last throws InvalidOperationException if no level
			// matches.
			var level = chapters.SelectMany(x => x.GetLevels()).Last(x =>
				{
					return x.Unlocked && x.Chapter.Unlocked && x.Chapter.Playable;
				});
			TransitionToLevel(level);
		};

		titleScreen.OnStartDemoSelected += () => {
			difficultySelectScreen.OpenUsingScreenManager(screenManager, inputsDispatcher, difficultyLevel => {
				difficultySelectScreen.CloseToLeft();
				screenManager.ForceCloseAll();
				OnStartDemo?.Invoke(difficultyLevel);
			});
		};
		titleScreen.OnChangeProfileSelected += () =>
		{
			profileSelectScreen.OpenUsingScreenManager(screenManager, inputsDispatcher, profileIndex =>
			{
				// Saves right after loading so the chosen profile persists.
				GameManager.Instance.LoadProfile(profileIndex, false);
				GameManager.Instance.SaveGameData();
				profileSelectScreen.CloseToLeft();
			});
		};
		titleScreen.OnSettingsSelected += ShowSettings;
		titleScreen.OnCreditsSelected += ShowCredits;
		titleScreen.OnExitSelected += () => { OnExit?.Invoke(); };

		settingsScreen.OnExitRequested += () => settingsScreen.Close();
		creditsScreen.OnExitRequested += () => creditsScreen.Close();
		// A local function can be called by the lambdas above even though it is declared after
		// them. The first keychain callback only stores confirmed keychains and closes the screen.
		// The second stores the given keychains, clears the stack and starts the level.
		// OnLevelPicked is not null-checked on either path.
		void TransitionToLevel(Level level)
		{
			if (GameManager.Instance.IsKeychainsMechanicAvailable())
			{
				keychainsSelectScreen.OpenUsingScreenManager(screenManager, inputsDispatcher, level, closeResult =>
				{
					if (closeResult.ConfirmedKeychains)
					{
						PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.SetSelectedKeychains(closeResult.SelectedKeychains.ToArray());
					}
					keychainsSelectScreen.CloseToLeft();
				}, keychains => {
					PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.SetSelectedKeychains(keychains);
					keychainsSelectScreen.CloseToLeft();
					screenManager.ForceCloseAll();
					OnLevelPicked.Invoke(level);
				});
			}
			else
			{
				OnLevelPicked.Invoke(level);
			}
		}
	}

	private void Start()
	{
		// The dispatcher is created in Awake, and Awake runs before Start on the same object, so
		// it exists here.
		Singleton<InputManager>.GetInstance().ConfigureInputsDispatcher(inputsDispatcher);
	}

	private void OnEnable()
	{
		// Awake runs before OnEnable, so inputMaster has already been created.
		inputMaster.Enable();
	}

	private void OnDisable()
	{
		inputMaster.Disable();
	}

	private void Update()
	{
		if (shown)
		{
			Singleton<InputManager>.GetInstance().ActionsHandler.ActivateSteamMenuActions();
		}
	}

	/// <summary>
	/// Stores the chapters, initializes the child screens and opens the title. Child Init calls
	/// such as LevelSelectScreen.Init subscribe events, so this should run once.
	/// </summary>
	public void Init(RythmContext rhythmContext, IReadOnlyList<Chapter> chapters)
	{
		this.chapters = chapters;
		
		Singleton<InputManager>.GetInstance().OnSchemeChanged += OnControlSchemeChanged;

		levelSelectScreen.Init();
		chapterSelectScreen.Init();
		titleScreen.Init(rhythmContext, chapters);
		settingsScreen.Init(rhythmContext, simpleCalibrationScreen, rhythmContext.MusicController.Pause, rhythmContext.MusicController.Unpause);

		creditsScreen.Init(background);


		ShowTitle();
	}

	private void OnControlSchemeChanged(InputManager.SchemeChangeData schemeChangeData)
	{
		if (!shown) return;

		UpdateCursorVisibility(schemeChangeData.Gamepad);
	}

	private void UpdateCursorVisibility(GamepadType gamepadType)
	{
		// The cursor is visible and unlocked only when no gamepad is active. With a gamepad it is
		// hidden and locked.
		var visible = gamepadType == GamepadType.None;
		Cursor.visible = visible;
		Cursor.lockState = visible ? CursorLockMode.None : CursorLockMode.Locked;
	}

	public void HideInstant()
	{
		shown = false;

		titleScreen.Close();
		backgroundAnim.HideInstant();
	}

	public void Show()
	{
		shown = true;

		// Clears any leftover screens so the stack starts again from the title screen.
		screenManager.ForceCloseAll();

		titleScreen.Open(screenManager, inputsDispatcher);
		backgroundAnim.ShowInstant();
		UpdateCursorVisibility(Singleton<InputManager>.GetInstance().ActiveGamepad);
	}

	public void OpenCreditsScreen(bool autoScroll, bool showInstant, Action onClosed, bool showPlaytestThanks = false) {
		creditsScreen.Open(screenManager, inputsDispatcher, autoScroll, showInstant, onClosed, showPlaytestThanks);
	}

	public void ShowGameCompletedPopup()
	{
		PopupCreator.TemplateBasedPopup popup = null;
		// The close callback hides the popup manager as a whole.
		popup = commonPopupsCreator.CreateGameCompletedPopup(popupManager.transform, inputsDispatcher, () => {
			popupManager.Hide();
		});

		popupManager.ShowPopup(popup, inputsDispatcher);
	}

	private void ShowTitle()
	{
		titleScreen.Open(screenManager, inputsDispatcher);
	}

	private void ShowSettings()
	{
		settingsScreen.Open(screenManager, inputsDispatcher, null, null);
	}

	private void ShowCredits() {
		creditsScreen.Open(screenManager, inputsDispatcher, false, false, null);
	}
}
