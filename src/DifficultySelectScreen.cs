/*
 * Runs the difficulty picker screen. OpenUsingScreenManager stores the screen manager, inputs
 * dispatcher and callback, opens the screen and pushes it with three hide, show and close
 * callbacks. Pressing next confirms at once, or, when more than one level is already unlocked,
 * pauses item navigation and shows a yes/no warning whose yes path confirms. Confirming turns the
 * selected item's position into a DifficultyLevel for the stored callback. Select and back inputs
 * are honored only while the slide animation allows interaction, and select is also ignored in the
 * frame a popup closed.
 */
using System;
using System.Linq;
using InputActionsSystem;
using MibeNo;
using MibeNo.UI.ScreensManagement;
using UnityEngine;
using UnityEngine.Localization;


public class DifficultySelectScreen : MonoBehaviour, IScreen
{
    [SerializeField] private DifficultyLevelItemNavigation itemsNavigation;
    [SerializeField] private DifficultyLevelItemButtonsController itemsController;
    [SerializeField] private FloatingButton backBtn;
    [SerializeField] private FloatingButton nextBtn;
    [SerializeField] private HintsPanelController hintsController;
    [SerializeField] private SidewaysSlideAnimationMB sidewaysSlideAnimation;

    [SerializeField] private LocalizedString goLeftLString;
    [SerializeField] private LocalizedString goRightLString;
    [SerializeField] private LocalizedString selectLString;

    [SerializeField] private PopupManager popupManager;
    [SerializeField] private CommonPopupsCreator popupsCreator;
    [SerializeField] private LocalizedString newGameWarningPopupMessageLString;
    [SerializeField] private LocalizedString newGameWarningPopupTitleLString;

    // Dependencies.
    private RectTransform rectTransform;
    
    private ScreenManager currentScreenManager;
    private InputsDispatcher inputsDispatcher;

    private System.Action<DifficultyLevel> onDifficultySelected;

    private IInputAction ConfirmInputAction => Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select;

    /// <summary>
    /// Set and cleared by the slide animation's interaction events hooked up in Awake; both input
    /// handlers check it.
    /// </summary>
    private bool inputsAllowed;
    
    /// <summary>
    /// Set by either popup answer and cleared in LateUpdate, so the select press that answered the
    /// popup is not also taken as a press on next in the same frame.
    /// </summary>
    private bool popupClosedThisFrame = false;

    // Needed because the control from it is being disconnected and reconnected a bit so at start when enabled.
    private bool? isOpen = null;

    private IPopup newGameWarningPopup;

    private void Awake()
    {
        sidewaysSlideAnimation.OnEnableInteraction += () =>
        {
            inputsAllowed = true;
        };
        sidewaysSlideAnimation.OnDisableInteraction += () =>
        {
            inputsAllowed = false;
        };
    }

    private void Start()
    {
        // Create popups.
        newGameWarningPopup = popupsCreator.CreateYesNoPopup(popupManager.transform, newGameWarningPopupTitleLString, newGameWarningPopupMessageLString,
            yesAction: () =>
            {
                // Unpause navigation.
                itemsNavigation.Unpause();
                popupClosedThisFrame = true;
                // Proceed with the selected screen.
                popupManager.Hide();
                // Confirms after the popup is hidden, so the callback runs with the popup already
                // closed.
                ConfirmDifficultyLevel();
            },
            noAction: () =>
            {
                // Unpause navigation.
                itemsNavigation.Unpause();
                popupClosedThisFrame = true;
                // Hide the popup.
                popupManager.Hide();
            },
            inputsDispatcher
        );

        // Null means Open has not run yet. If Open ran before Start, isOpen is true, and this
        // leaves the opened screen as it is instead of hiding it.
        if (isOpen == null)
        {
            isOpen = false;
            itemsNavigation.Disable();
            sidewaysSlideAnimation.HideInstant();
        }
        // Add the click action.
        backBtn.OnClicked += () =>
        {
            Close();
        };
        nextBtn.OnClicked += () =>
        {
            // If more than one level is already unlocked, show a warning popup.
            bool warningRequred = GameManager.Instance.LevelsManager.Levels.Where(x => x.Unlocked).Count() > 1;
            if (warningRequred)
            {
                // Pause navigation.
                itemsNavigation.Pause();
                // Show the warning popup.
                popupManager.ShowPopup(newGameWarningPopup, inputsDispatcher);
            }
            else
            {
                ConfirmDifficultyLevel();
            }
        };

        // Runs once here and then on every selection change, so next is active only while some
        // item is selected.
        UpdateNextBtnState();
        itemsController.OnSelectedButtonChanged += () =>
        {
            UpdateNextBtnState();
        };

        InputActionsHandler actions = Singleton<InputManager>.GetInstance().ActionsHandler;
        hintsController.CreateHint(actions.UI_Left, goLeftLString);
        hintsController.CreateHint(actions.UI_Right, goRightLString);

        backBtn.SetInputIcon(actions.UI_Back);
        nextBtn.SetInputIcon(actions.UI_Select);
    }

    private void LateUpdate()
    {
        popupClosedThisFrame = false;
    }

    private void ConfirmDifficultyLevel()
    {
        // The item's position in Buttons decides the level, from index 0 (Easy) to 3 (Hardcore). A
        // missing selection gives -1, and that or any index above 3 falls to the default case,
        // which throws InvalidOperationException.
        int itemIndex = itemsController.Buttons.ToList().IndexOf(itemsController.SelectedButton);
        DifficultyLevel level;
        
        switch (itemIndex) {
            case 0: level = DifficultyLevel.Easy; break;
            case 1: level = DifficultyLevel.Normal; break;
            case 2: level = DifficultyLevel.Hard; break;
            case 3: level = DifficultyLevel.Hardcore; break;
            default: throw new InvalidOperationException();
        }

        onDifficultySelected?.Invoke(level);
    }

    private void UI_Select_Performed(ButtonInputContext obj)
    {
        if (!inputsAllowed || popupClosedThisFrame)
        {
            return;
        }

        // Forwards the select input to the next button instead of confirming directly, so the
        // keyboard and gamepad path goes through the same button.
        nextBtn.NotifyClicked();
    }

    private void Back_Performed(ButtonInputContext obj)
    {
        if (!inputsAllowed)
        {
            return;
        }

        backBtn.NotifyClicked();
    }

    public void OpenUsingScreenManager(ScreenManager screenManager, InputsDispatcher inputsDispatcher, System.Action<DifficultyLevel> onDifficultySelected)
    {
        sidewaysSlideAnimation.ShowFromRight();

        currentScreenManager = screenManager;
        this.inputsDispatcher = inputsDispatcher;
        this.onDifficultySelected = onDifficultySelected;

        Open();

        currentScreenManager.PushScreen(this,
            new SimpleScreenStackBehaviour(
            () => {HideLeft();},
            () => {Show();},
            () => {Close();}
            ));
    }

    private void Open()
    {
        isOpen = true;

        Show();

        // Uses the dispatcher that OpenUsingScreenManager stored, so it must be set before Open
        // runs.
        itemsNavigation.InitInputs(inputsDispatcher, this);
        itemsNavigation.Enable(); // Done here because the navigation needs to be restarted.

        // Saves first, then reads the profile save data; the last item stays locked until some
        // profile has beaten the game.
        GameManager.Instance.SaveGameData();
        bool beatenGameAtLeastOnce = GameManager.Instance.GetProfilesSaveDatas().Any(x => x.BeatenGame);
        itemsController.Buttons.Last().SetLockState(!beatenGameAtLeastOnce);
        itemsController.Restart();

        itemsNavigation.Restart();
        
        // On gamepad, the second item, which maps to Normal, is preselected.
        if (Singleton<InputManager>.GetInstance().IsUsingGamepad())
        {
            itemsNavigation.SelectButton(itemsController.Buttons[1]);
        }
    }

    /// <summary>
    /// Public exit that slides the screen out to the left, while Close, used by the back button,
    /// slides it to the right; both finish in OnCloseCommon.
    /// </summary>
    public void CloseToLeft()
    {
        HideLeft();
        OnCloseCommon();
    }

    private void Close()
    {
        HideRight();
        OnCloseCommon();
    }

    private void OnCloseCommon()
    {
        // Clearing the callback means a confirm after closing reaches no caller.
        isOpen = false;
        onDifficultySelected = null;

        itemsNavigation.Disable();
        currentScreenManager.PopScreen(this);
        currentScreenManager = null;
    }

    private void Show()
    {
        sidewaysSlideAnimation.ShowFromRight();

        // The context starts before the subscriptions; HideCommon removes the context and
        // unsubscribes both handlers, so Show and HideCommon must stay paired.
        inputsDispatcher.StartContext(this);

        inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select, UI_Select_Performed);
        inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back, Back_Performed);
    }

    private void HideLeft()
    {
        sidewaysSlideAnimation.HideToLeft();
        HideCommon();
    }

    private void HideRight()
    {
        sidewaysSlideAnimation.HideToRight();
        HideCommon();
    }

    private void HideCommon()
    {
        inputsDispatcher.RemoveContext(this);

        inputsDispatcher.UnsubscribeFromInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select, UI_Select_Performed);
        inputsDispatcher.UnsubscribeFromInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back, Back_Performed);
    }

    private void UpdateNextBtnState()
    {
        nextBtn.SetActive(itemsController.SelectedButton != null);
    }
}
