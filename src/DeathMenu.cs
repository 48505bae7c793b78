/*
 * Wraps the death screen and the keychain picker in one panel with a fading background, and both
 * share one ScreenManager. Show turns the object on, pushes the death screen, and subscribes the
 * caller's restart and skip callbacks to this menu's events. Close unsubscribes them, force-closes
 * every pushed screen, and turns the object off once the background hide has had time to play.
 * Choices made on the death screen are passed on through this class's own events. The
 * change-keychains choice opens the picker on top of the death screen.
 */
using DG.Tweening;
using InputActionsSystem;
using System;
using System.Linq;
using MibeNo.UI.Animations;
using MibeNo.UI.ScreensManagement;
using UnityEngine;
using UnityEngine.Localization;

public class DeathMenu : MonoBehaviour
{
    [SerializeField]
    private DeathScreen deathScreen;
    [SerializeField]
    private KeychainsSelectScreen keychainsSelectScreen;
    [SerializeField]
    private EntryAnimation backgroundAnim;

    private ScreenManager screenManager = new();
    private InputsDispatcher inputsDispatcher;
    private Action restartBehaviour, skipBehaviour;
    /// <summary>
    /// Tri-state flag: null until Start or Show runs. Start hides and deactivates the menu only if
    /// Show has not already been called before it.
    /// </summary>
    private bool? shown;
    /// <summary>
    /// Delayed deactivation scheduled by Close. It is killed on Show and on destroy, so a pending
    /// call cannot switch off a menu that was reopened or is already gone.
    /// </summary>
    private Tween hideTween;

    private IButtonInputAction backAction;

    public bool Shown => shown == true;

    public event Action OnRestartPicked, OnSkipPicked, OnExitToMenuPicked, OnExitToDesktopPicked;

    private void Start()
    {
        backAction = Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back;
        deathScreen.OnRestartPicked += () => OnRestartPicked?.Invoke();
        deathScreen.OnSkipPicked += () => OnSkipPicked?.Invoke();
        deathScreen.OnChangeKeychainsPicked += () =>
        {
            // The first callback runs when the picker closes: confirmed keychains are stored in
            // the profile and applied to gameplay, then the picker is closed to the left. The
            // second callback applies the given keychains the same way and then raises the restart
            // event.
            keychainsSelectScreen.OpenUsingScreenManager(screenManager, inputsDispatcher, GameManager.Instance.LevelsPlayer.CurrentLevel, closeResult =>
            {
                if (closeResult.ConfirmedKeychains)
                {
                    PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.SetSelectedKeychains(closeResult.SelectedKeychains.ToArray());
                    // Gameplay is given the profile's SelectedKeychains read back after setting,
                    // so both hold what the profile stored.
                    Singleton<GameplayManager>.GetInstance().SetKeychains(PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.SelectedKeychains);
                }
                keychainsSelectScreen.CloseToLeft();
            }, keychains =>
            {
                PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.SetSelectedKeychains(keychains);
                Singleton<GameplayManager>.GetInstance().SetKeychains(PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.SelectedKeychains);
                OnRestartPicked?.Invoke();
            });
        };
        deathScreen.OnExitToMenuPicked += () => OnExitToMenuPicked?.Invoke();
        deathScreen.OnExitToDesktopPicked += () => OnExitToDesktopPicked?.Invoke();

        if (shown == null)
        {
            backgroundAnim.HideInstant();
            gameObject.SetActive(false);
            shown = false;
        }
    }

    private void OnDestroy()
    {
        if (hideTween.IsActive())
        {
            hideTween.Kill();
        }
    }

    public void Show(Action restartBehaviour, InputsDispatcher inputsDispatcher, LocalizedString tipLString = null, Action skipBehaviour = null)
    {
        // A repeated Show returns here, so the callbacks are not subscribed a second time.
        if (shown == true)
        {
            return;
        }

        shown = true;
        this.inputsDispatcher = inputsDispatcher;
        if (hideTween.IsActive())
        {
            hideTween.Kill();
        }
        gameObject.SetActive(true);

        backgroundAnim.Show();
        deathScreen.OpenUsingScreenManager(screenManager, inputsDispatcher, tipLString);

        // The delegates are kept so Close can unsubscribe exactly the ones added here.
        this.restartBehaviour = restartBehaviour;
        OnRestartPicked += restartBehaviour;
        this.skipBehaviour = skipBehaviour;
        OnSkipPicked += skipBehaviour;
    }

    public void Close()
    {
        if (shown == false)
        {
            return;
        }

        shown = false;
        if (hideTween.IsActive())
        {
            hideTween.Kill();
        }
        // Deactivation waits for the background's HideDuration so its hide animation can play on
        // an active object.
        hideTween = DOVirtual.DelayedCall(backgroundAnim.HideDuration, () =>
        {
            gameObject.SetActive(false);
        });

        backgroundAnim.Hide();
        screenManager.ForceCloseAll();
        OnRestartPicked -= restartBehaviour;
        OnSkipPicked -= skipBehaviour;
        restartBehaviour = null;
    }
}
