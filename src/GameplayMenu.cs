/*
 * Runs the in-game pause menu. Show opens the pause screen through a shared ScreenManager, turns
 * the object on and plays the background animation. Each pause option closes and pops the pause
 * screen, calls Hide, then raises its matching public action. Hide plays the background exit and
 * turns the object off after HideDuration through a tracked delayed tween, which a new Show
 * cancels. Init runs its setup only once, and Start wires the pause options and turns the object
 * off until the first Show.
 */
using System;
using System.Linq;
using DG.Tweening;
using MibeNo.UI;
using MibeNo.UI.Animations;
using MibeNo.UI.ScreensManagement;
using UnityEngine;
using UnityEngine.EventSystems;

public class GameplayMenu : MonoBehaviour
{
    /// <summary>
    /// Raised after the pause screen has been closed and popped and Hide has run, so listeners
    /// already see Shown as false.
    /// </summary>
    public Action OnContinue { get; set; }
    public Action OnArenaRestart { get; set; }
    public Action OnArenaRestartToCheckpoint { get; set; }
    public Action OnExitToMenu { get; set; }
    public Action OnExitToDesktop { get; set; }
    public Action OnSettingsClosed { get; set; }

    /// <summary>
    /// Invoked when the menu starts showing.
    /// </summary>
    public Action OnShow { get; set; }

    /// <summary>
    /// Invoked when the menu starts hiding.
    /// </summary>
    public Action OnHide { get; set; }

    /// <summary>
    /// Set true at the start of Show and false at the start of Hide, not when the background
    /// animation finishes.
    /// </summary>
    public bool Shown => shown;


    [SerializeField] private PauseScreen pauseScreen;
    [SerializeField] private SettingsScreen settingsScreen;
    [SerializeField] private CalibrationScreen calibrationScreen;
    [SerializeField] private SimpleCalibrationScreen simpleCalibrationScreen;
    [SerializeField] private KeychainsSelectScreen keychainsSelectScreen;
    [SerializeField] private EntryAnimation backgroundAnimation;
    [SerializeField] private EntryAnimation opaqueBackgroundAnimation;

    private bool shown;
    private bool initialized;
    /// <summary>
    /// Shared by the pause screen and the keychain screen; the restart path after a keychain change
    /// calls ForceCloseAll on it.
    /// </summary>
    private ScreenManager screenManager = new();
    /// <summary>
    /// Kept so Show can cancel a pending deactivation: a hide quickly followed by a show would
    /// otherwise turn off the visible menu when the delay runs out.
    /// </summary>
    private Tween hideTween;
    private TweenTracker tweenTracker = new();
    private InputsDispatcher InputsDispatcher => GameplayManager.GetInstance().InputsDispatcher;

    private void Awake()
    {
        // Asking to leave settings only closes that screen; the close itself is passed on as
        // OnSettingsClosed.
        settingsScreen.OnExitRequested += () => settingsScreen.Close();
        settingsScreen.OnClosed += () => OnSettingsClosed?.Invoke();
    }

    private void Start()
    {
        pauseScreen.OnContinueSelected += () =>
        {
            pauseScreen.Close();
            screenManager.PopScreen(pauseScreen);
            Hide();

            OnContinue?.Invoke();
        };

        pauseScreen.OnRestartArenaSelected += () =>
        {
            pauseScreen.Close();
            screenManager.PopScreen(pauseScreen);
            Hide();

            OnArenaRestart?.Invoke();
        };

        pauseScreen.OnRestartToCheckpointSelected += () =>
        {
            pauseScreen.Close();
            screenManager.PopScreen(pauseScreen);
            Hide();

            OnArenaRestartToCheckpoint?.Invoke();
        };

        pauseScreen.OnChangeKeychainsSelected += () =>
        {
            // Read once when the keychain screen opens, and used by both of its callbacks below.
            bool canChangeKeychainsWithoutRestart =
                GameplayManager.GetInstance().CanChangeKeychainsWithoutRestart();

            keychainsSelectScreen.OpenUsingScreenManager(
                screenManager,
                InputsDispatcher,
                GameManager.Instance.LevelsPlayer.CurrentLevel,
                closeResult =>
                {
                    // The close-result callback applies the choice only when ConfirmedKeychains is
                    // true; otherwise it just slides the screen away.
                    keychainsSelectScreen.CloseToLeft();

                    if (closeResult.ConfirmedKeychains)
                    {
                        // Keychains are stored in the profile first, and gameplay is then given
                        // the profile's stored list, not the raw selection.
                        PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.SetSelectedKeychains(
                            closeResult.SelectedKeychains.ToArray());
                        GameplayManager.GetInstance().SetKeychains(
                            PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.SelectedKeychains);

                        // When the change needs a restart, every open screen is force-closed
                        // instead of popping the pause screen alone, then the menu hides and
                        // OnArenaRestart is raised.
                        if (!canChangeKeychainsWithoutRestart)
                        {
                            screenManager.ForceCloseAll();
                            Hide();
                            OnArenaRestart?.Invoke();
                        }
                    }
                },
                keychains =>
                {
                    // This callback gets the keychains directly and applies them with no
                    // confirmation check.
                    PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.SetSelectedKeychains(keychains);
                    GameplayManager.GetInstance().SetKeychains(
                        PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.SelectedKeychains);

                    keychainsSelectScreen.CloseToLeft();

                    if (!canChangeKeychainsWithoutRestart)
                    {
                        screenManager.ForceCloseAll();
                        Hide();
                        OnArenaRestart?.Invoke();
                    }
                },
                new KeychainsSelectScreen.OpenConfig
                {
                    ShowLevelRestartWarning = !canChangeKeychainsWithoutRestart
                });
        };

        pauseScreen.OnExitToMenuSelected += () =>
        {
            pauseScreen.Close();
            screenManager.PopScreen(pauseScreen);
            Hide();

            OnExitToMenu?.Invoke();
        };
        pauseScreen.OnExitToDesktopSelected += () =>
        {
            pauseScreen.Close();
            screenManager.PopScreen(pauseScreen);
            Hide();

            OnExitToDesktop?.Invoke();
        };

        // The menu starts with the opaque background hidden and the object off, so nothing shows
        // until Show.
        opaqueBackgroundAnimation.HideInstant();
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Kills the pending hide tween so its callback never runs on a destroyed object.
        tweenTracker.KillTrackedTweens();
    }

    public void Show()
    {
        shown = true;

        pauseScreen.Open(screenManager);

        // Cancels a deactivation still pending from an earlier Hide.
        if (hideTween?.IsActive() == true)
        {
            hideTween.Kill();
        }

        gameObject.SetActive(true);
        backgroundAnimation.Show();

        OnShow?.Invoke();
    }

    private void Hide()
    {
        shown = false;

        backgroundAnimation.Hide();

        if (hideTween?.IsActive() == true)
        {
            hideTween.Kill();
        }

        // Passing false for ignoreTimeScale makes the delay follow Unity's time scale.
        hideTween = DOVirtual.DelayedCall(backgroundAnimation.HideDuration, () =>
        {
            gameObject.SetActive(false);
        }, false);
        tweenTracker.Register(hideTween);

        OnHide?.Invoke();
    }

    public void Init(RythmContext rhythmContext)
    {
        // Later calls return at once, so screens are not initialized twice.
        if (initialized)
        {
            return;
        }

        initialized = true;

        // The pause screen receives the shared screen manager and the settings screen; settings
        // and calibration are then hidden until opened.
        pauseScreen.Init(screenManager, settingsScreen, InputsDispatcher);
        settingsScreen.Init(rhythmContext, simpleCalibrationScreen);
        calibrationScreen.Init(rhythmContext);

        settingsScreen.Hide(true);
        calibrationScreen.Hide(true);

        backgroundAnimation.HideInstant();
    }
}
