/*
 * Shows the levels of one chapter as a row of pooled items and reports the chosen level through a
 * callback. Init wires the buttons and layout and must run before Open. Open stores the screen
 * manager, input dispatcher, chapter and callback, fills the pool, preselects the last unlocked
 * level, pushes the screen onto the stack and subscribes input handlers. Every selection change
 * goes through UpdateDisplay, which treats the layout's SelectedIndex as an index into the pool's
 * instances. Custom songs are picked in a separate music selection panel and saved to the current
 * profile.
 */
using System;
using System.Linq;
using NaughtyAttributes;
using MibeNo.UI.Animations;
using MibeNo.UI.ScreensManagement;
using MibeNo.Utility;
using TMPro;
using UnityEngine;
using ValvaZa.CustomSongs;
using InputActionsSystem;

public class LevelSelectScreen : MonoBehaviour, IScreen
{
	[SerializeField] private FloatingButton backBtn = default;
	[SerializeField] private FloatingButton playBtn = default;
	[SerializeField] private FloatingButton leftArrowBtn = default;
	[SerializeField] private FloatingButton rightArrowBtn = default;
	[SerializeField] private FloatingButton customMusicBtn = default;

	[SerializeField] private FieldPool<LevelItem> levelItemsPool = default;
	[SerializeField] private SquareSelectionLayout levelsLayout = default;
	[SerializeField] private EntryAnimation bgAnimation = default;
	[SerializeField] private EntryAnimation windowAnimation = default;
	[SerializeField] private TextMeshProUGUI title = default;
	[SerializeField] private ChallengeUI challengeUI = default;
	[SerializeField] private SelectedSongUI selectedSongUI = default;
	[SerializeField] private MusicSelectionUI musicSelectionUI = default;

	public Chapter Chapter => chapter;

	/// <summary>
	/// Only the left and right handlers check this, so navigation is ignored while the music
	/// selection panel is shown; the select, action and back handlers still fire.
	/// </summary>
	private bool InputsAllowed => !musicSelectionUI.Shown;

	private ScreenManager screenManager;
	private InputsDispatcher inputsDispatcher;
	private Chapter chapter;
	/// <summary>
	/// Guards Show and Hide so repeated calls don't replay the animations or start and remove the
	/// input context twice.
	/// </summary>
	private bool shown;
	
	/// <summary>
	/// Set by Open and invoked by SelectLevel without a null check, so Open must run before play
	/// can be clicked.
	/// </summary>
	private Action<Level> onLevelSelected;

	/// <summary>
	/// Uses += on the button and layout events, so calling this twice would run each handler twice.
	/// Both animations start hidden so the first Show animates in.
	/// </summary>
	public void Init()
	{
		backBtn.OnClicked += () => Close();
		// UpdateDisplay sets the play button inactive when the selected level is locked.
		playBtn.OnClicked += () => SelectLevel(GetLayoutSelectedLevel());

		// Every layout selection change, including arrow presses, refreshes the buttons, item
		// states, challenge panel and song panel.
		levelsLayout.OnChanged += UpdateDisplay;
		leftArrowBtn.OnClicked += () => levelsLayout.SelectPrevious();
		rightArrowBtn.OnClicked += () => levelsLayout.SelectNext();
		customMusicBtn.OnClicked += () => OpenMusicSelection ();

		bgAnimation.HideInstant();
		windowAnimation.HideInstant();
	}

	private void Start()
	{
		backBtn.SetInputIcon(Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back);
		playBtn.SetInputIcon(Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select);
		customMusicBtn.SetInputIcon(Singleton<InputManager>.GetInstance().ActionsHandler.UI_Action2);
	}

	/// <summary>
	/// Input handlers go through NotifyClicked so keys and gamepad take the same path as clicking
	/// the button.
	/// </summary>
	private void UI_Action2_Performed(ButtonInputContext context)
	{
		customMusicBtn.NotifyClicked();
	}

	private void UI_Select_Performed(ButtonInputContext obj)
	{
		playBtn.NotifyClicked();
	}

	private void Back_Performed(ButtonInputContext obj)
	{
		backBtn.NotifyClicked();
	}

	/// <summary>
	/// Opens the song picker with the registered songs and the song currently shown. When it
	/// closes, game data is saved whether or not a song was picked.
	/// </summary>
	private void OpenMusicSelection()
	{
		var songsManager = GameManager.Instance.CustomSongsManager;

		musicSelectionUI.Open(songsManager.Songs, selectedSongUI.Song, inputsDispatcher, result => {
			// Clearing and then registering replaces the manager's whole list with the picker's
			// list instead of merging the two.
			songsManager.ClearSongs();
			songsManager.RegisterSongs(musicSelectionUI.Songs);

			if (result.Selected) {
				PlayerProfileManager.CurrentPlayerProfile.SetCustomSong(result.SelectedSong);
				selectedSongUI.SetSong(result.SelectedSong);
			}

			// Runs after a possible new pick, so if the profile's song is no longer in the
			// manager's list it is cleared from both the profile and the panel.
			if (PlayerProfileManager.CurrentPlayerProfile.CustomSong?.CustomSong != null && !songsManager.Contains(PlayerProfileManager.CurrentPlayerProfile.CustomSong.CustomSong)) {
				PlayerProfileManager.CurrentPlayerProfile.SetCustomSong(null);
				selectedSongUI.SetSong(null);
			}

			GameManager.Instance.SaveGameData();
		});
	}

	/// <summary>
	/// Recomputes visible state from the layout's SelectedIndex. With 5 children at index 0, the
	/// left arrow is inactive and the right one active; at index 4 the right arrow is inactive.
	/// Item i in the pool is styled as the layout's child i.
	/// </summary>
	private void UpdateDisplay()
	{
		playBtn.SetActive(GetLayoutSelectedLevel().Unlocked);

		leftArrowBtn.SetActive(levelsLayout.SelectedIndex > 0);
		rightArrowBtn.SetActive(levelsLayout.SelectedIndex < levelsLayout.GetChildren().Count - 1);

		var levelItems = levelItemsPool.Instances;
		for (int i = 0; i < levelItems.Count; i ++)
		{
			var level = levelItems[i].Level;
			var levelItem = levelItems[i];
			var isLocked = !level.Unlocked;
			if (i == levelsLayout.SelectedIndex)
			{
				levelItem.SetSelected(isLocked);
			}
			else
			{
				levelItem.SetNotSelected(isLocked);
			}
		}

		UpdateChallengeUI();
		UpdateSelectedSongUI();
	}

	/// <summary>
	/// Indexes the pool with the layout's index, so the two must stay in the same order.
	/// </summary>
	private Level GetLayoutSelectedLevel()
	{
		return levelItemsPool.Instances[levelsLayout.SelectedIndex].Level;
	}

	/// <summary>
	/// Order matters: the chapter is stored before Refresh reads its levels, and the items exist
	/// before the layout selection is set. Input subscriptions use this screen as their context
	/// key, the same key Show and Hide use.
	/// </summary>
	public void Open(ScreenManager screenManager, InputsDispatcher inputsDispatcher, Chapter chapter, Action<Level> onLevelSelected)
	{
		this.screenManager = screenManager;
		this.inputsDispatcher = inputsDispatcher;
		this.chapter = chapter;
		this.onLevelSelected = onLevelSelected;
		Refresh();

		title.GetComponent<UnityEngine.Localization.Components.LocalizeStringEvent>().StringReference = chapter.LocalizedName;

		// An empty localized reference falls back to the chapter's developer name written directly
		// into the title.
		if (chapter.LocalizedName.IsEmpty)
			title.text = chapter.DevName;


		// Preselects the last unlocked level. For levels [unlocked, unlocked, locked],
		// FindLastIndex returns 1.
		levelsLayout.Select(Array.FindLastIndex(chapter.GetLevels(), x => x.Unlocked), true);
		selectedSongUI.SetSong(PlayerProfileManager.CurrentPlayerProfile.CustomSong);


		UpdateDisplay();
		Show();
		screenManager.PushScreen(this, new SimpleScreenStackBehaviour(Hide, Show, Close));

		inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Left, UI_Left_Performed);
		inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Right, UI_Right_Performed);
		inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select, UI_Select_Performed);
		inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Action2, UI_Action2_Performed);
		inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back, Back_Performed);
	}

	private void UI_Left_Performed(ButtonInputContext obj)
	{
		if(InputsAllowed) leftArrowBtn.NotifyClicked();
	}

	private void UI_Right_Performed(ButtonInputContext obj)
	{
		if(InputsAllowed) rightArrowBtn.NotifyClicked();
	}

	/// <summary>
	/// The song panel unlocks only for completed levels; being unlocked is not enough.
	/// </summary>
	private void UpdateSelectedSongUI()
	{
		if (GetLayoutSelectedLevel().Completed)
			selectedSongUI.SetUnlocked();
		else
			selectedSongUI.SetLocked();
	}

	private void UpdateChallengeUI()
	{
		// The challenge panel is shown only for a DefaultLevel whose keychain is set and reports
		// CanBeUnlocked. Every other case hides it.
		if (GetLayoutSelectedLevel() is DefaultLevel defLevel && defLevel.KeychainToUnlock != null && defLevel.KeychainToUnlock.CanBeUnlocked)
		{
			challengeUI.gameObject.SetActive(true);
			challengeUI.SetKeychain(defLevel.KeychainToUnlock);
		}
		else
			challengeUI.gameObject.SetActive(false);
	}

	/// <summary>
	/// Public so other code, such as the debug helper, can rebuild the items after level state
	/// changes. Resizes the pool to the level count, gives each item its level by index, then
	/// redraws.
	/// </summary>
	public void Refresh()
	{
		var levels = chapter.GetLevels();
		levelItemsPool.PrepareInstances(levels.Length);
		for (int i = 0; i < levels.Length; i++)
		{
			var level = levels[i];
			levelItemsPool.Instances[i].SetLevel(level);
		}
		UpdateDisplay();
	}

	private void SelectLevel(Level level)
	{
		onLevelSelected(level);
	}

	public void Hide()
	{
		if (!shown) return;
		shown = false;
		bgAnimation.Hide();
		windowAnimation.Hide();

		inputsDispatcher.RemoveContext(this);
	}
	private void Show()
	{
		if (shown) return;
		shown = true;
		bgAnimation.Show();
		windowAnimation.Show();

		inputsDispatcher.StartContext(this);
		// Refreshing on every show picks up level state that changed while another screen was on
		// top.
		Refresh();
	}

	public void Close()
	{
		Hide();
		// Hides first, so the animations run and the input context is removed before the screen is
		// popped from the stack.
		screenManager.PopScreen(this);
	}
}
