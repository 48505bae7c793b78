using System;
using System.Collections.Generic;
using System.Linq;
using InputActionsSystem;
using MibeNo.UI.Animations;
using MibeNo.UI.ScreensManagement;
using NewSaveSystem;
using SettingsScreenSystem;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Utility;

/// <summary>
/// The settings screen of the main menu and of the pause menu: tabs that open the settings pages,
/// the settings themselves bound to the live audio, display, accessibility and calibration state,
/// and the calibration screen opened from the calibration button. Settings that wait for Apply are
/// reverted when the screen closes without applying; anything changed is saved on close.
/// </summary>
public class SettingsScreen : MonoBehaviour, IScreen
{
    [SerializeField] private EntryAnimation entryAnimation;
    [SerializeField] private SettingsTabButtonsController tabButtonsController;
    [SerializeField] private SettingsContentController contentController;
    [SerializeField] private HintsPanelController hintsPanelController;

    [Space]
    [SerializeField] private FloatingButton backBtn;
    [SerializeField] private FloatingButton applyBtn;
    [SerializeField] private FloatingButton restoreDefaultsBtn;
    [SerializeField] private FloatingButton calibrateBtn;

    [Header("Audio")]
    [SerializeField] private VolumeSetting masterVolumeSetting;
    [SerializeField] private VolumeSetting musicVolumeSetting;
    [SerializeField] private VolumeSetting soundEffectsVolumeSetting;
    [SerializeField] private VolumeSetting metronomeVolumeSetting;

    [Header("Display")]
    [SerializeField] private LocaleDropdownSetting languageSetting;
    [SerializeField] private ResolutionDropdownSetting resolutionSetting;
    [SerializeField] private FullScreenModeDropdownSetting fullScreenModeSetting;
    [SerializeField] private ToggleSetting vSyncSetting;
    [SerializeField] private ToggleSetting limitFramerateSetting;
    [SerializeField] private IntInputFieldSetting maxFramerateSetting;
    [SerializeField] private int minAllowedFramerate = 30;
    [SerializeField] private int maxAllowedFramerate = 360;
    [SerializeField] private SliderSetting uiScaleSetting;
    [SerializeField] private float minUIScale = 0.75f;
    [SerializeField] private float maxUIScale = 1.5f;
    [SerializeField] private SliderSetting screenshakeIntensitySetting;

    [Header("Accessibility")]
    [SerializeField] private ToggleSetting useMetronomeSetting;
    [SerializeField] private SliderSetting flashingIntensitySetting;
    [SerializeField] private ToggleSetting enablePlayerFlashingSetting;

    [Header("Hints")]
    [SerializeField] private LocalizedString previousTabLString;
    [SerializeField] private LocalizedString nextTabLString;

    /// <summary>
    /// Raised by the back button and the back input; the owner decides whether to Close.
    /// </summary>
    public event Action OnExitRequested;

    /// <summary>
    /// Raised after the screen has closed and left the screen stack.
    /// </summary>
    public event Action OnClosed;

    private RythmContext rhythmContext;
    private SimpleCalibrationScreen simpleCalibrationScreen;
    private Action pauseMusic;
    private Action unpauseMusic;
    private SettingsSet settingsSet;

    private ScreenManager screenManager;
    private InputsDispatcher inputsDispatcher;
    private Action onClosed;

    private readonly SettingsContext settingsContext = new SettingsContext();
    private readonly HashSet<ISetting> initializedSettings = new HashSet<ISetting>();
    private readonly List<(object owner, Func<bool> back)> backOverrides = new List<(object, Func<bool>)>();

    private SettingsContent currentContent;
    private bool initialized;
    private bool open;
    /// <summary>
    /// Null until the first Show or Hide, so Start hides the screen only if nothing showed it
    /// first.
    /// </summary>
    private bool? shown;
    /// <summary>
    /// Set by any change while open, so closing saves only when something changed.
    /// </summary>
    private bool changedSinceOpen;
    /// <summary>
    /// Set while settings show the stored values, so the change notices that raises are not taken
    /// for changes by the player.
    /// </summary>
    private bool displayingStoredData;

    private InputActionsHandler Actions => Singleton<InputManager>.GetInstance().ActionsHandler;

    private void Start()
    {
        if (shown == null)
        {
            Hide(true);
        }
    }

    private void OnDestroy()
    {
        UnsubscribeInputs();
    }

    /// <summary>
    /// Binds every setting, the tabs and the buttons. Runs once; the music callbacks are called
    /// around the calibration screen, whose song would otherwise play over the menu music.
    /// </summary>
    public void Init(RythmContext rhythmContext, SimpleCalibrationScreen simpleCalibrationScreen,
        Action pauseMusic = null, Action unpauseMusic = null)
    {
        this.rhythmContext = rhythmContext;
        this.simpleCalibrationScreen = simpleCalibrationScreen;
        this.pauseMusic = pauseMusic;
        this.unpauseMusic = unpauseMusic;

        if (initialized)
        {
            return;
        }

        initialized = true;

        // The defaults are the settings file's; without a loaded game a fresh set gives the same
        // ones.
        settingsSet = GameManager.Instance != null && GameManager.Instance.SettingsSet != null
            ? GameManager.Instance.SettingsSet
            : new SettingsSet();

        BindAudioSettings();
        BindDisplaySettings();
        BindAccessibilitySettings();

        tabButtonsController.OnButtonSelected += OnTabSelected;
        foreach (SettingsTabButton tab in tabButtonsController.Buttons)
        {
            SettingsTabButton targetTab = tab;
            targetTab.PointerEvents.OnEnter += _ =>
            {
                if (open && shown == true)
                    tabButtonsController.UpdateState(targetTab, false);
            };
            targetTab.PointerEvents.OnExit += _ =>
            {
                if (open && shown == true)
                    tabButtonsController.UpdateState(null, false);
            };
            targetTab.PointerEvents.OnLeftUp += () =>
            {
                if (open && shown == true && targetTab.PointerEvents.PointerInside)
                    SelectTab(targetTab);
            };
        }

        backBtn.OnClicked += RequestExit;
        backBtn.SetInputIcon(Actions.UI_Back);
        applyBtn.OnClicked += ApplyChanges;
        applyBtn.SetInputIcon(Actions.UI_Action2);
        restoreDefaultsBtn.OnClicked += RestoreDefaults;
        restoreDefaultsBtn.SetInputIcon(Actions.UI_Action1);
        calibrateBtn.OnClicked += OpenCalibration;
        calibrateBtn.SetInputIcon(Actions.UI_Help);

        hintsPanelController.CreateHint(Actions.UI_PreviousTab, previousTabLString);
        hintsPanelController.CreateHint(Actions.UI_NextTab, nextTabLString);

        UpdateApplyButton();
    }

    /// <summary>
    /// Pushes the screen onto the stack and opens the given page, or the first one. The other
    /// screens' inputs stop while this one is on top.
    /// </summary>
    public void Open(ScreenManager screenManager, InputsDispatcher inputsDispatcher, SettingsContent initialContent = null,
        Action onClosed = null)
    {
        this.screenManager = screenManager;
        this.inputsDispatcher = inputsDispatcher;
        this.onClosed = onClosed;

        open = true;
        changedSinceOpen = false;
        backOverrides.Clear();

        SubscribeInputs();

        // Settings may have changed elsewhere since the last opening (for example the volume or the
        // window), so every page that was shown before is refreshed and its baseline taken again.
        DisplayStoredData(initializedSettings);
        settingsContext.SaveInitialStates();

        Show();

        SettingsTabButton initialTab = initialContent != null
            ? tabButtonsController.Buttons.FirstOrDefault(x => x.Content == initialContent)
            : null;
        SelectTab(initialTab ?? tabButtonsController.Buttons.FirstOrDefault(), force: true);

        screenManager.PushScreen(this, new SimpleScreenStackBehaviour(() => Hide(false), Show, Close));
    }

    /// <summary>
    /// Drops the choices that wait for Apply, leaves the stack and saves the settings if anything
    /// changed.
    /// </summary>
    public void Close()
    {
        if (!open)
        {
            return;
        }

        open = false;

        if (settingsContext.HasUnappliedChanges())
        {
            settingsContext.RevertAll();
        }

        Hide(false);
        UnsubscribeInputs();
        backOverrides.Clear();

        screenManager.PopScreen(this);

        if (changedSinceOpen && GameManager.Instance != null)
        {
            GameManager.Instance.SaveGameData();
        }

        Action closedCallback = onClosed;
        onClosed = null;
        closedCallback?.Invoke();
        OnClosed?.Invoke();
    }

    /// <summary>
    /// Hides the screen and stops its input and navigation; the screen stays open (on the stack)
    /// until Close.
    /// </summary>
    public void Hide(bool instant)
    {
        shown = false;

        if (instant)
        {
            entryAnimation.HideInstant();
        }
        else
        {
            entryAnimation.Hide();
        }

        if (currentContent != null)
        {
            currentContent.InterruptSettingsInteraction();
        }

        contentController.DisableNavigation();

        if (inputsDispatcher != null)
        {
            inputsDispatcher.RemoveContext(this);
        }
    }

    /// <summary>
    /// While registered, the back input closes what the owner has open (an expanded drop-down)
    /// instead of leaving the screen. The latest registration answers first.
    /// </summary>
    public void RegisterBackOverride<TData>(DropdownSetting<TData> dropdownSetting)
    {
        UnregisterBackOverride(dropdownSetting);
        backOverrides.Add((dropdownSetting, dropdownSetting.Back));
    }

    public void UnregisterBackOverride<TData>(DropdownSetting<TData> dropdownSetting)
    {
        backOverrides.RemoveAll(x => ReferenceEquals(x.owner, dropdownSetting));
    }

    private void Show()
    {
        shown = true;

        entryAnimation.Show();
        inputsDispatcher.StartContext(this);

        if (currentContent != null)
        {
            currentContent.InitInputs(inputsDispatcher, this);
            currentContent.Show();
        }

        UpdateApplyButton();
    }

    private void SubscribeInputs()
    {
        inputsDispatcher.SubscribeToInputPerformed(this, Actions.UI_Back, Back_Performed);
        inputsDispatcher.SubscribeToInputPerformed(this, Actions.UI_PreviousTab, PreviousTab_Performed);
        inputsDispatcher.SubscribeToInputPerformed(this, Actions.UI_NextTab, NextTab_Performed);
        inputsDispatcher.SubscribeToInputPerformed(this, Actions.UI_Action1, Action1_Performed);
        inputsDispatcher.SubscribeToInputPerformed(this, Actions.UI_Action2, Action2_Performed);
        inputsDispatcher.SubscribeToInputPerformed(this, Actions.UI_Help, Help_Performed);
    }

    private void UnsubscribeInputs()
    {
        if (inputsDispatcher == null || Singleton<InputManager>.GetInstance() == null)
        {
            return;
        }

        inputsDispatcher.UnsubscribeFromInputPerformed(this, Actions.UI_Back, Back_Performed);
        inputsDispatcher.UnsubscribeFromInputPerformed(this, Actions.UI_PreviousTab, PreviousTab_Performed);
        inputsDispatcher.UnsubscribeFromInputPerformed(this, Actions.UI_NextTab, NextTab_Performed);
        inputsDispatcher.UnsubscribeFromInputPerformed(this, Actions.UI_Action1, Action1_Performed);
        inputsDispatcher.UnsubscribeFromInputPerformed(this, Actions.UI_Action2, Action2_Performed);
        inputsDispatcher.UnsubscribeFromInputPerformed(this, Actions.UI_Help, Help_Performed);
    }

    private void Back_Performed(ButtonInputContext ctx)
    {
        if (shown != true)
        {
            return;
        }

        for (int i = backOverrides.Count - 1; i >= 0; i--)
        {
            if (backOverrides[i].back())
            {
                return;
            }
        }

        backBtn.NotifyClicked();
    }

    private void PreviousTab_Performed(ButtonInputContext ctx)
    {
        if (shown != true || tabButtonsController.SelectedButton == null)
        {
            return;
        }

        SelectTab(tabButtonsController.Buttons.GetPreviousItemLooped(tabButtonsController.SelectedButton));
    }

    private void NextTab_Performed(ButtonInputContext ctx)
    {
        if (shown != true || tabButtonsController.SelectedButton == null)
        {
            return;
        }

        SelectTab(tabButtonsController.Buttons.GetNextItemLooped(tabButtonsController.SelectedButton));
    }

    private void Action1_Performed(ButtonInputContext ctx)
    {
        if (shown == true)
        {
            restoreDefaultsBtn.NotifyClicked();
        }
    }

    private void Action2_Performed(ButtonInputContext ctx)
    {
        if (shown == true)
        {
            applyBtn.NotifyClicked();
        }
    }

    private void Help_Performed(ButtonInputContext ctx)
    {
        if (shown == true)
        {
            calibrateBtn.NotifyClicked();
        }
    }

    private void RequestExit()
    {
        OnExitRequested?.Invoke();
    }

    private void SelectTab(SettingsTabButton tab, bool force = false)
    {
        if (tab == null || (!force && tab == tabButtonsController.SelectedButton))
        {
            return;
        }

        tabButtonsController.SelectButton(tab);
    }

    private void OnTabSelected(SettingsTabButton tab)
    {
        ShowContent(tab.Content);
    }

    /// <summary>
    /// The page's navigation takes the directions in this screen's input context; the page's
    /// settings are set up the first time it is shown, since a page's settings are only known once
    /// it has been active.
    /// </summary>
    private void ShowContent(SettingsContent content)
    {
        if (currentContent != null && currentContent != content)
        {
            currentContent.InterruptSettingsInteraction();
        }

        currentContent = content;

        content.InitInputs(inputsDispatcher, this);
        contentController.ShowContent(content);
        InitContentSettings(content);
        content.ResetNavigation();

        UpdateApplyButton();
    }

    private void InitContentSettings(SettingsContent content)
    {
        foreach (ISetting setting in content.Settings)
        {
            if (!initializedSettings.Add(setting))
            {
                continue;
            }

            setting.Init(settingsContext);
            DisplayStoredData(new[] { setting });
            setting.OnChanged += OnSettingChanged;

            if (setting is IAppliedSetting appliedSetting)
            {
                appliedSetting.SaveInitialState();
            }
        }

        UpdateFramerateLimitState();
    }

    private void DisplayStoredData(IEnumerable<ISetting> settings)
    {
        displayingStoredData = true;
        try
        {
            foreach (ISetting setting in settings)
            {
                setting.DisplayCurrentData();
            }
        }
        finally
        {
            displayingStoredData = false;
        }
    }

    private void OnSettingChanged()
    {
        if (open && !displayingStoredData)
        {
            changedSinceOpen = true;
        }

        UpdateFramerateLimitState();
        UpdateApplyButton();
    }

    private void ApplyChanges()
    {
        if (!settingsContext.HasUnappliedChanges())
        {
            return;
        }

        settingsContext.ApplyAll();
        changedSinceOpen = true;

        // Applying the window size or mode changes what the other display settings show.
        DisplayStoredData(initializedSettings);

        UpdateApplyButton();
    }

    /// <summary>
    /// Restores the defaults of the page being shown only.
    /// </summary>
    private void RestoreDefaults()
    {
        if (currentContent == null)
        {
            return;
        }

        currentContent.InterruptSettingsInteraction();

        foreach (ISetting setting in currentContent.Settings)
        {
            setting.RestoreDefault();
        }

        changedSinceOpen = true;
        UpdateFramerateLimitState();
        UpdateApplyButton();
    }

    /// <summary>
    /// Opens the calibration screen over this one with the current latency; a confirmed result
    /// becomes the player's latency and marks the game calibrated.
    /// </summary>
    private void OpenCalibration()
    {
        if (simpleCalibrationScreen == null || rhythmContext == null)
        {
            return;
        }

        currentContent?.InterruptSettingsInteraction();
        pauseMusic?.Invoke();

        simpleCalibrationScreen.OpenWithScreenManager(screenManager, inputsDispatcher, rhythmContext.LatencySettings, result =>
        {
            if (result.ConfirmedChanges)
            {
                LatencySettingsUtils.UpdateData(rhythmContext.LatencySettings, result.InputCorrection, result.AudioVideoOffset);
                rhythmContext.LatencySettings.Calibrated = true;
                changedSinceOpen = true;
            }

            unpauseMusic?.Invoke();
        });
    }

    private void UpdateApplyButton()
    {
        applyBtn.SetActive(settingsContext.HasUnappliedChanges());
    }

    /// <summary>
    /// The frame cap can only be edited while the frame rate is limited.
    /// </summary>
    private void UpdateFramerateLimitState()
    {
        maxFramerateSetting.SetEnabled(GlobalSettings.LimitFramerate);
    }

    private void BindAudioSettings()
    {
        masterVolumeSetting.Initialize(settingsSet.Audio_MasterVolume.DefaultValue);
        musicVolumeSetting.Initialize(settingsSet.Audio_MusicVolume.DefaultValue);
        soundEffectsVolumeSetting.Initialize(settingsSet.Audio_SoundEffectsVolume.DefaultValue);
        metronomeVolumeSetting.Initialize(settingsSet.Audio_MetronomeVolume.DefaultValue);
    }

    private void BindDisplaySettings()
    {
        languageSetting.Initialize(
            LocalizationSettings.AvailableLocales.Locales
                .Select(x => new DropdownSetting<Locale>.Option(x, x.Identifier.CultureInfo.NativeName))
                .ToArray(),
            () => LocalizationSettings.SelectedLocale,
            x => LocalizationSettings.SelectedLocale = x,
            new Optional<Locale>(SettingsSet.GetLocaleFromLanguageCode(settingsSet.Display_Language.DefaultValue)),
            (a, b) => a?.Identifier.Code == b?.Identifier.Code);

        // One option per window size the display offers, largest first; the refresh rate is kept.
        Resolution[] resolutions = Screen.resolutions
            .GroupBy(x => (x.width, x.height))
            .Select(x => x.First())
            .OrderByDescending(x => x.width)
            .ThenByDescending(x => x.height)
            .ToArray();
        resolutionSetting.Initialize(
            resolutions.Select(x => new DropdownSetting<Resolution>.Option(x, $"{x.width} x {x.height}")).ToArray(),
            () => new Resolution { width = Screen.width, height = Screen.height },
            x => Screen.SetResolution(x.width, x.height, Screen.fullScreenMode, GlobalSettings.RefreshRate),
            new Optional<Resolution>(new Resolution
            {
                width = settingsSet.Display_ResolutionWidth.DefaultValue,
                height = settingsSet.Display_ResolutionHeight.DefaultValue
            }),
            (a, b) => a.width == b.width && a.height == b.height);

        fullScreenModeSetting.Initialize(
            new[] { FullScreenMode.ExclusiveFullScreen, FullScreenMode.FullScreenWindow, FullScreenMode.Windowed }
                .Select(fullScreenModeSetting.CreateOption)
                .ToArray(),
            () => Screen.fullScreenMode,
            x => Screen.SetResolution(Screen.width, Screen.height, x, GlobalSettings.RefreshRate),
            new Optional<FullScreenMode>(settingsSet.Display_FullScreenMode.DefaultValue));

        vSyncSetting.BindData(() => QualitySettings.vSyncCount > 0, x => QualitySettings.vSyncCount = x ? 1 : 0,
            settingsSet.Display_VSync.DefaultValue);

        limitFramerateSetting.BindData(() => GlobalSettings.LimitFramerate, x =>
        {
            GlobalSettings.LimitFramerate = x;
            GlobalSettings.ApplyFramerateSettings();
        }, settingsSet.Display_LimitFramerate.DefaultValue);

        maxFramerateSetting.BindData(() => GlobalSettings.MaxFramerate, x =>
        {
            GlobalSettings.MaxFramerate = x;
            GlobalSettings.ApplyFramerateSettings();
        }, minAllowedFramerate, maxAllowedFramerate, new Optional<int>(settingsSet.Display_MaxFramerate.DefaultValue));

        uiScaleSetting.Initialize(minUIScale, maxUIScale, 1f, "P0", "P0", 0.05f,
            () => GlobalSettings.UIScale, x => GlobalSettings.UIScale = x, settingsSet.Display_UIScale.DefaultValue);

        screenshakeIntensitySetting.Initialize(0f, 1f, 1f, "P0", "P0", 0.1f,
            () => GlobalSettings.ScreenshakeIntensity, x => GlobalSettings.ScreenshakeIntensity = x,
            settingsSet.Display_ScreenshakeIntensity.DefaultValue);
    }

    private void BindAccessibilitySettings()
    {
        useMetronomeSetting.BindData(() => GlobalSettings.UseMetronome, x => GlobalSettings.UseMetronome = x,
            settingsSet.Accessibility_UseMetronome.DefaultValue);

        flashingIntensitySetting.Initialize(0f, 1f, 1f, "P0", "P0", 0.1f,
            () => GlobalSettings.FlashingIntensity, x => GlobalSettings.FlashingIntensity = x,
            settingsSet.Accessibility_FlashingIntensity.DefaultValue);

        enablePlayerFlashingSetting.BindData(() => GlobalSettings.EnablePlayerFlashing,
            x => GlobalSettings.EnablePlayerFlashing = x, settingsSet.Accessibility_EnablePlayerFlashing.DefaultValue);
    }
}
