/*
 * Runs the title menu as a screen in a screen-manager stack. Init gives it the rhythm context and
 * chapter list, hides it and builds the exit popup. Open then stores the screen manager and input
 * dispatcher, shows the menu and pushes it with Hide, Show and Close as the stack callbacks. Show
 * and Hide set the menu's visibility, navigation state, input context and audio visualiser. Hiding
 * delays the visualiser shutdown until the exit animation ends, and a later Show cancels that
 * pending shutdown.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MibeNo.UI.Animations;
using MibeNo.UI.ScreensManagement;
using TMPro;
using UnityEngine;


public class TitleScreen : MonoBehaviour, IScreen
{
    public Action OnContinueSelected { get; set; }
    public Action OnNewGameSelected { get; set; }
    public event Action OnLevelSelectSelected;
    public Action OnStartDemoSelected { get; set; }
    public Action OnChangeProfileSelected { get; set; }
    public Action OnSettingsSelected { get; set; }
    public Action OnCreditsSelected { get; set; }
    public Action OnExitSelected { get; set; }


    [SerializeField] private EntryAnimation entryAnimation;
    [SerializeField] private MenuButtonsController buttonsController;
    [SerializeField] private MenuNavigation menuNavigation;
    [SerializeField] private MenuAudioVisualiser menuAudioVisualiser;
    [SerializeField] private PopupManager popupManager;
    [SerializeField] private CommonPopupsCreator commonPopupsCreator;
    [SerializeField] private MenuButton playBtn;
    [SerializeField] private MenuButton newGameBtn;
    [SerializeField] private MenuButton continueBtn;
    [SerializeField] private MenuButton startDemoBtn;
    [SerializeField] private MenuButton levelSelectBtn;
    [SerializeField] private MenuButton changeProfileBtn;
    [SerializeField] private MenuButton settingsBtn;
    [SerializeField] private MenuButton creditsBtn;
    [SerializeField] private MenuButton exitBtn;
    [Space]
    [SerializeField] private GameObject startDemoBtnSlot;
    [SerializeField] private GameObject continueBtnSlot;
    [SerializeField] private GameObject newGameBtnSlot;
    [SerializeField] private GameObject levelSelectBtnSlot;
    [Space]
    [SerializeField] private TextMeshProUGUI profileText;

    private Tween disableVisualiserTween;
    private ScreenManager screenManager;
    private InputsDispatcher inputsDispatcher;

    private IReadOnlyList<Chapter> chapters;

    private IPopup exitPopup;
    private bool onShowBlockedInputs;
    private Coroutine onShowInputsBlockCoroutine;
    /// <summary>
    /// Null means neither Init, Open nor Start has set the visibility yet. Start uses this so it
    /// doesn't hide a menu that was already shown before Start ran.
    /// </summary>
    private bool? shown = null;


    private void Start()
    {
        // The play button and the level select button raise the same event.
        playBtn.OnClick += () => { OnLevelSelectSelected?.Invoke(); };
        startDemoBtn.OnClick += () => { OnStartDemoSelected?.Invoke(); };
        newGameBtn.OnClick += () => { OnNewGameSelected?.Invoke(); };
        continueBtn.OnClick += () => { OnContinueSelected?.Invoke(); };
        levelSelectBtn.OnClick += () => { OnLevelSelectSelected?.Invoke(); };
        changeProfileBtn.OnClick += () => { OnChangeProfileSelected?.Invoke(); };
        settingsBtn.OnClick += () => { OnSettingsSelected?.Invoke(); };
        creditsBtn.OnClick += () => { OnCreditsSelected?.Invoke(); };

        // Pressing exit shows the popup built in Init, so Init must run before exit can be
        // pressed.
        exitBtn.OnClick += () => { popupManager.ShowPopup(exitPopup, inputsDispatcher); };

        menuNavigation.Disable();

        //If not shown
        if (shown == null)
        {
            shown = false;
            entryAnimation.HideInstant();
        }
    }

    public void Init(RythmContext rhythmContext, IReadOnlyList<Chapter> chapters)
    {
        this.chapters = chapters;
        menuAudioVisualiser.Init(rhythmContext);
        menuAudioVisualiser.Disable();
        menuNavigation.Disable();

        shown = false;
        entryAnimation.HideInstant();

        exitPopup = commonPopupsCreator.CreateExitToDesktopPopup(popupManager.transform,
            () => OnExitSelected?.Invoke(), () =>
            {
                popupManager.Hide();
                buttonsController.EnterScreen();
                menuNavigation.Unpause();
            }, inputsDispatcher);
    }

    public void Open(ScreenManager screenManager, InputsDispatcher inputsDispatcher)
    {
        this.screenManager = screenManager;
        this.inputsDispatcher = inputsDispatcher;

        menuNavigation.InitInputs(inputsDispatcher, this);
        buttonsController.Restart();

        // Stops a visualiser shutdown left pending by an earlier Hide from turning the visualiser
        // off after reopening.
        if (disableVisualiserTween.IsActive())
            disableVisualiserTween.Kill();

        Show();

        menuNavigation.Enable();
        screenManager.PushScreen(this, new SimpleScreenStackBehaviour(Hide, Show, Close));
    }

    private void Show()
    {
        shown = true;
        startDemoBtnSlot.gameObject.SetActive(false);

        // Continue and level select are offered only once the current profile's playthrough has
        // started.
        if (PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.Started)
        {
            continueBtnSlot.gameObject.SetActive(true);
            levelSelectBtnSlot.gameObject.SetActive(true);
        }
        else
        {
            continueBtnSlot.gameObject.SetActive(false);
            levelSelectBtnSlot.gameObject.SetActive(false);
        }

        // The profile index counts from zero, so index 0 is shown as "P1".
        profileText.text = $"P{PlayerProfileManager.CurrentProfileIndex + 1}";

        entryAnimation.Show();

        if (disableVisualiserTween.IsActive())
            disableVisualiserTween.Kill();

        menuAudioVisualiser.Enable();

        buttonsController.EnterScreen();
        menuNavigation.Unpause();

        // Requires that Open has set inputsDispatcher first.
        inputsDispatcher.StartContext(this);
    }

    public void Hide()
    {
        shown = false;

        if (disableVisualiserTween.IsActive())
            disableVisualiserTween.Kill();

        entryAnimation.Hide();
        menuNavigation.Pause();

        // The visualiser keeps running through the exit animation and is turned off only when it
        // ends, after HideDuration.
        disableVisualiserTween = DOVirtual.DelayedCall(entryAnimation.HideDuration,
            () => { menuAudioVisualiser.Disable(); });

        if (onShowInputsBlockCoroutine != null)
            StopCoroutine(onShowInputsBlockCoroutine);

        // Gives input back to whatever context lies below this screen.
        inputsDispatcher.RemoveContext(this);
    }

    public void Close()
    {
        Hide();
    }
}
