/*
 * One page of the death menu that passes its button clicks on as events. It is opened by pushing
 * it onto a ScreenManager with its own Hide, Show and Close as stack callbacks. Open sets the
 * death message and optional tip, and shows the skip and change-keychains slots only when they
 * apply. It then resets the buttons and shows the screen. Show and Hide toggle the entry
 * animation, button navigation and the screen's input context, guarded by the shown flag. A fresh
 * open keeps navigation disabled for half a second.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Linq;
using MibeNo.UI.Animations;
using MibeNo.UI.ScreensManagement;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

public class DeathScreen : MonoBehaviour, IScreen
{
    [SerializeField]
    private EntryAnimation entryAnimation;

    [SerializeField]
    private TextMeshProUGUI deathMessageText;

    [SerializeField]
    private FloatingButton restartBtn;
    [SerializeField]
    private GameObject changeKeychainsBtnSlot;
    [SerializeField]
    private FloatingButton skipBtn;
    [SerializeField]
    private GameObject skipBtnSlot, skipBtnSlotSpace;
    [SerializeField]
    private FloatingButton changeKeychainsBtn;
    [SerializeField]
    private FloatingButton exitToMenuBtn;
    [SerializeField]
    private FloatingButton exitToDesktopBtn;

    [SerializeField]
    private FloatingButtonsController buttonsController;
    [SerializeField]
    private FloatingButtonsNavigation buttonsNavigation;

    [Space]
    [SerializeField]
    private LocalizedString defaultDeathMessageLString;
    [SerializeField]
    private GameObject tip;
    [SerializeField]
    private TextMeshProUGUI tipText;
    [SerializeField]
    private EntryAnimation tipEntryAnimation;

    /// <summary>
    /// Null until Start or Show runs. Start hides the screen instantly only if Show has not already
    /// set this.
    /// </summary>
    private bool? shown;

    private InputsDispatcher inputsDispatcher;

    public event Action OnRestartPicked;
    public event Action OnChangeKeychainsPicked;
    public event Action OnExitToMenuPicked;
    public event Action OnExitToDesktopPicked;
    public event Action OnSkipPicked;

    public bool Shown => shown == true;

    private void Start()
    {
        restartBtn.OnClicked += () => OnRestartPicked?.Invoke();
        changeKeychainsBtn.OnClicked += () => OnChangeKeychainsPicked?.Invoke();
        exitToMenuBtn.OnClicked += () => OnExitToMenuPicked?.Invoke();
        exitToDesktopBtn.OnClicked += () => OnExitToDesktopPicked?.Invoke();
        skipBtn.OnClicked += () => OnSkipPicked?.Invoke();

        if (shown == null)
        {
            entryAnimation.HideInstant();
            buttonsNavigation.Disable();
            shown = false;
        }
    }

    public void OpenUsingScreenManager(ScreenManager screenManager, InputsDispatcher inputsDispatcher, LocalizedString tipLString = null)
    {
        this.inputsDispatcher = inputsDispatcher;
        // The dispatcher is stored before Open because Show starts this screen's input context on
        // it.
        buttonsNavigation.InitInputs(inputsDispatcher, this, true);

        Open(tipLString);

        // The stack behaviour gets Hide, a Show(false) that resumes without the post-death delay,
        // and Close.
        screenManager.PushScreen(this, new SimpleScreenStackBehaviour(Hide, () => Show(false), Close));
    }

    /// <summary>
    /// Opens screen and shows it 
    /// </summary>
    /// <param name="tipLString"></param>
    public void Open(LocalizedString tipLString = null)
    {
        deathMessageText.GetComponent<LocalizeStringEvent>().StringReference = defaultDeathMessageLString;
        // A null or empty tip string hides the tip object entirely.
        if (tipLString != null && !tipLString.IsEmpty)
        {
            tip.gameObject.SetActive(true);
            tipText.GetComponent<LocalizeStringEvent>().StringReference = tipLString;
        }
        else
        {
            tip.gameObject.SetActive(false);
        }

        // The skip slot and its spacer are toggled together from the same flag.
        bool showSkipBtn = Singleton<GameplayManager>.GetInstance().LevelsPlayer.CanSkipCurrentLevel();
        skipBtnSlot.SetActive(showSkipBtn);
        skipBtnSlotSpace.SetActive(showSkipBtn);

        // The change-keychains slot appears if any configured keychain is already unlocked or can
        // be unlocked.
        bool showChangeKeychainsBtn = GameManager.Instance.GameConfig.Keychains.Any(x => x.CanBeUnlocked || x.Unlocked);
        changeKeychainsBtnSlot.gameObject.SetActive(showChangeKeychainsBtn);

        buttonsController.Restart();
        buttonsNavigation.Restart();

        Show(true);

        // Hiding the tip instantly first makes its entry animation replay on every open.
        tipEntryAnimation.HideInstant();
        tipEntryAnimation.Show();
    }

    private void Show(bool immediatelyAfterDeath)
    {
        if (shown == true)
        {
            return;
        }

        shown = true;

        entryAnimation.Show();

        // Right after death, navigation is disabled and re-enabled 0.5 seconds later, so the
        // buttons cannot be used at once. When resuming, the selection is cleared and paused
        // navigation is unpaused.
        if (immediatelyAfterDeath)
        {
            buttonsNavigation.Disable();
            StartCoroutine(DelayedNavigationEnable());
        }
        else
        {
            buttonsController.ClearSelectedButton();
            buttonsNavigation.Unpause();
        }

        inputsDispatcher.StartContext(this);
    }

    private void Hide()
    {
        if (shown == false)
        {
            return;
        }

        shown = false;

        // Navigation is paused rather than disabled, which lets Show(false) resume it with
        // Unpause.
        buttonsNavigation.Pause();
        entryAnimation.Hide();

        inputsDispatcher.RemoveContext(this);
    }

    /// <summary>
    /// Hides screen and closes it
    /// </summary>
    public void Close()
    {
        Hide();
    }

    private IEnumerator DelayedNavigationEnable()
    {
        // WaitForSeconds uses scaled time, so a time scale of zero keeps navigation disabled.
        yield return new WaitForSeconds(0.5f);
        buttonsNavigation.Enable();
    }
}
