/*
 * Screen that lets the player pick one of four profile slots and passes the chosen index to a
 * callback. OpenUsingScreenManager stores the screen manager, dispatcher and callback, then opens
 * the screen. Opening enables navigation, preselects the current profile and fills each slot from
 * save data, and the screen is then pushed with its hide, show and close handlers. Show subscribes
 * back and confirm on the dispatcher and starts this screen's context; HideCommon undoes both.
 * These inputs act only while the slide animation allows interaction, and they go through the
 * floating buttons' NotifyClicked.
 */
using InputActionsSystem;
using UnityEngine;
using MibeNo.Audio;
using UnityEngine.Localization.Settings;
using MibeNo.UI.ScreensManagement;
using System;
using System.Linq;
using UnityEngine.Localization;

public class ProfileSelectScreen : MonoBehaviour, IScreen
{
    [SerializeField]
    private ProfileItemsNavigation itemsNavigation;
    [SerializeField]
    private ProfileItemsController itemsController;

    [SerializeField]
    private FloatingButton backBtn;
    [SerializeField]
    private FloatingButton selectBtn;

    [SerializeField]
    private HintsPanelController hintsController;
    [SerializeField]
    private SidewaysSlideAnimationMB sidewaysSlideAnimation;

    [SerializeField]
    private LocalizedString goLeftLString;
    [SerializeField]
    private LocalizedString goRightLString;
    [SerializeField]
    private LocalizedString selectLString;

    private IButtonInputAction ConfirmInputAction => Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select;
    private IButtonInputAction BackInputAction => Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back;

    private RectTransform rectTransform;

    private ScreenManager currentScreenManager;

    private InputsDispatcher inputsDispatcher;

    private Action<int> onProfileSelected;

    /// <summary>
    /// Set and cleared by the slide animation events, so back and confirm input is ignored while
    /// the screen slides.
    /// </summary>
    private bool inputsAllowed = false;
    /// <summary>
    /// Null means Open has not run yet. Start hides the screen instantly only in that case, so it
    /// does not undo an Open that happened before Start.
    /// </summary>
    private bool? isOpen = null;

    private void Awake()
    {
        sidewaysSlideAnimation.OnEnableInteraction += () => inputsAllowed = true;
        sidewaysSlideAnimation.OnDisableInteraction += () => inputsAllowed = false;
    }

    private void Start()
    {
        if (isOpen == null)
        {
            isOpen = false;
            itemsNavigation.Disable();

            sidewaysSlideAnimation.HideInstant();
        }

        backBtn.OnClicked += () =>
        {
            Close();
        };

        selectBtn.OnClicked += () =>
        {
            // Button order matches slot order because Open fills button i with profile i. IndexOf
            // gives -1 when the selected button is not in the list.
            int selectedButtonIndex = itemsController.Buttons.ToList().IndexOf(itemsController.SelectedButton);
            onProfileSelected?.Invoke(selectedButtonIndex);
        };

        InputActionsHandler actions = Singleton<InputManager>.GetInstance().ActionsHandler;

        hintsController.CreateHint(actions.UI_Left, goLeftLString);
        hintsController.CreateHint(actions.UI_Right, goRightLString);

        backBtn.SetInputIcon(BackInputAction);
        selectBtn.SetInputIcon(ConfirmInputAction);
    }

    private void OnDestroy()
    {
        InputActionsHandler actions = Singleton<InputManager>.GetInstance().ActionsHandler;
    }

    private void Confirm_Performed(ButtonInputContext obj)
    {
        if (inputsAllowed == true)
        {
            selectBtn.NotifyClicked();
        }
    }

    private void Back_performed(ButtonInputContext ctx)
    {
        if (inputsAllowed == true)
        {
            backBtn.NotifyClicked();
        }
    }

    public void OpenUsingScreenManager(ScreenManager screenManager, InputsDispatcher inputsDispatcher, Action<int> onProfileSelected)
    {
        sidewaysSlideAnimation.ShowFromRight();

        currentScreenManager = screenManager;

        this.onProfileSelected = onProfileSelected;
        this.inputsDispatcher = inputsDispatcher;

        // The dispatcher and callback are stored before Open because Show, called from Open,
        // subscribes through the dispatcher.
        itemsNavigation.InitInputs(inputsDispatcher, this);

        Open();

        // HideLeft, Show and Close are handed to the screen manager as this screen's stack
        // behaviour.
        screenManager.PushScreen(this, new SimpleScreenStackBehaviour(HideLeft, Show, Close));
    }

    private void Open()
    {
        isOpen = true;

        Show();

        itemsNavigation.Enable();
        itemsController.Restart();
        itemsNavigation.Restart();

        // Preselects the slot of the current profile, so the controller needs a button at that
        // index.
        itemsNavigation.SelectButton(itemsController.Buttons[PlayerProfileManager.CurrentProfileIndex]);

        // Saves before reading each slot's save data below.
        GameManager.Instance.SaveGameData();

        // The slot count is fixed at four, so the controller needs at least four buttons.
        for (int i = 0; i < 4; i++)
        {
            var profileData = GameManager.Instance.GetProfileSaveData(i);
            itemsController.Buttons[i].SetProfileData(i, profileData.Started, profileData.DifficultyLevel, profileData.UnlockedLevels);
        }
    }

    /// <summary>
    /// Differs from Close only in the slide direction.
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
        isOpen = false;

        // Once the callback is cleared, the select button does nothing until the screen is opened
        // again.
        onProfileSelected = null;

        itemsNavigation.Disable();

        currentScreenManager.PopScreen(this);
        currentScreenManager = null;
    }

    private void Show()
    {
        sidewaysSlideAnimation.ShowFromRight();

        inputsDispatcher.SubscribeToInputPerformed(this, BackInputAction, Back_performed);
        inputsDispatcher.SubscribeToInputPerformed(this, ConfirmInputAction, Confirm_Performed);

        // The context starts only after both input subscriptions are in place.
        inputsDispatcher.StartContext(this);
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
        inputsDispatcher.UnsubscribeFromInputPerformed(this, BackInputAction, Back_performed);
        inputsDispatcher.UnsubscribeFromInputPerformed(this, ConfirmInputAction, Confirm_Performed);

        inputsDispatcher.RemoveContext(this);
    }
}
