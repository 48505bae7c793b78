/*
 * Pause menu that passes button clicks to public callbacks, sends exit choices through
 * confirmation popups and opens settings on a separate screen. Init must run before Start and
 * Open, because it supplies the input dispatcher that Start passes to the popups and Open uses for
 * navigation. Open rebuilds which restart buttons appear and their order for the current level. It
 * then shows the screen and pushes it on the screen manager together with its Hide, Show and Close
 * callbacks.
 */
using DG.Tweening;
using UnityEngine;


using MibeNo.UI.Animations;

using MibeNo.UI.ScreensManagement;


using TMPro;

public class PauseScreen : MonoBehaviour, IScreen
{
    [SerializeField] private FloatingButton continueBtn;
    [SerializeField] private FloatingButton restartArenaBtn;
    [SerializeField] private GameObject restartLevelBtnSlot;
    [SerializeField] private FloatingButton restartLevelToCheckpointBtn;
    [SerializeField] private GameObject restartLevelToCheckpointBtnSlot;
    [SerializeField] private FloatingButton changeKeychainsBtn;
    [SerializeField] private GameObject changeKeychainsBtnSlot;
    [SerializeField] private FloatingButton settingsBtn;
    [SerializeField] private FloatingButton exitToMenuBtn;
    [SerializeField] private FloatingButton exitToDesktopBtn;
    [SerializeField] private FloatingButtonsController buttonsController;
    [SerializeField] private FloatingButtonsNavigation navigation;

    [Space]
    [SerializeField] private EntryAnimation entryAnimation;
    [SerializeField] private PopupManager popupManager;
    [SerializeField] private CommonPopupsCreator commonPopupsCreator;
    [SerializeField] private GameplayKeychainsUI gameplayKeychainsUI;
    [SerializeField] private PauseScreenChallengeUI challengeUI;

    public System.Action OnContinueSelected { get; set; } = null;
    public System.Action OnRestartArenaSelected { get; set; } = null;
    public System.Action OnRestartToCheckpointSelected { get; set; } = null;
    public System.Action OnChangeKeychainsSelected { get; set; } = null;
    public System.Action OnExitToMenuSelected { get; set; } = null;
    public System.Action OnExitToDesktopSelected { get; set; } = null;

    private ScreenManager screenManager;
    private InputsDispatcher inputsDispatcher;
    private SettingsScreen settingsScreen;
    /// <summary>
    /// Null until the screen is first shown or hidden; this lets Start tell whether Open has
    /// already run.
    /// </summary>
    private bool? shown = null;

    private void Start()
    {
        // Confirming either popup raises the matching exit callback. Cancelling calls HidePopup,
        // which closes the popup and gives navigation back to the pause buttons.
        IPopup exitToDesktopPopup = commonPopupsCreator.CreateExitToDesktopPopup(popupManager.transform, () => OnExitToDesktopSelected?.Invoke(), () => HidePopup(), inputsDispatcher);
        IPopup exitToMenuPopup = commonPopupsCreator.CreateExitToMenuPopup(popupManager.transform, () => OnExitToMenuSelected?.Invoke(), () => HidePopup(), inputsDispatcher);

        continueBtn.OnClicked += () => OnContinueSelected?.Invoke();
        restartArenaBtn.OnClicked += () => OnRestartArenaSelected?.Invoke();
        restartLevelToCheckpointBtn.OnClicked += () => OnRestartToCheckpointSelected?.Invoke();
        changeKeychainsBtn.OnClicked += () => OnChangeKeychainsSelected?.Invoke();
        // screenManager and settingsScreen are read when the button is clicked, so Init only has
        // to set them before the first click.
        settingsBtn.OnClicked += () => settingsScreen.Open(screenManager, inputsDispatcher);
        exitToMenuBtn.OnClicked += () => popupManager.ShowPopup(exitToMenuPopup, inputsDispatcher);
        exitToDesktopBtn.OnClicked += () => popupManager.ShowPopup(exitToDesktopPopup, inputsDispatcher);

        // If Open ran before Start, shown is already true and the screen stays visible; otherwise
        // it starts hidden at once, with no animation.
        if (shown == null)
        {
            Hide(true);
            shown = false;
        }
    }


    public void Init(ScreenManager screenManager, SettingsScreen settingsScreen, InputsDispatcher inputsDispatcher)
    {
        this.screenManager = screenManager;
        this.settingsScreen = settingsScreen;
        this.inputsDispatcher = inputsDispatcher;

        // Back and Pause both act as a Continue click, so pressing pause again resumes play. Both
        // subscriptions are tied to this screen as their input context.
        inputsDispatcher.SubscribeToInputPerformed(this, InputManager.Instance.ActionsHandler.UI_Back, _ => { continueBtn.NotifyClicked(); });
        inputsDispatcher.SubscribeToInputPerformed(this, InputManager.Instance.ActionsHandler.Pause, _ => { continueBtn.NotifyClicked(); });

        buttonsController.Restart();
        navigation.Disable();
    }

    private void HidePopup()
    {
        popupManager.Hide();
        navigation.Unpause();
        buttonsController.ClearSelectedButton();
    }

    public void Open(ScreenManager screenManager)
    {
        navigation.InitInputs(inputsDispatcher, this, withRefresh: true);



        LevelsPlayer levelsPlayer = GameplayManager.Instance.LevelsPlayer;

        if (levelsPlayer.CanRestartCurrentLevelToCheckpoint())
        {
            // Puts the checkpoint restart slot before the level restart slot when a checkpoint
            // restart is possible, and after it otherwise. The swap runs only when the order is
            // wrong, so opening the menu again keeps the order stable.
            if (restartLevelToCheckpointBtnSlot.transform.GetSiblingIndex() > restartLevelBtnSlot.transform.GetSiblingIndex())
            {
                Utility.TransformUtility.SwapHierarchyPositions(restartLevelToCheckpointBtnSlot.transform, restartLevelBtnSlot.transform);
            }
        }
        else
        {
            if (restartLevelToCheckpointBtnSlot.transform.GetSiblingIndex() < restartLevelBtnSlot.transform.GetSiblingIndex())
            {
                Utility.TransformUtility.SwapHierarchyPositions(restartLevelToCheckpointBtnSlot.transform, restartLevelBtnSlot.transform);
            }
        }



        bool canRestartLevel = levelsPlayer.CanRestartCurrentLevel();
        bool canRestartLevelToCheckpoint = levelsPlayer.CanRestartCurrentLevelToCheckpoint();
        bool respawnPointIsLevelStart = levelsPlayer.CurrentLevelContext != null && levelsPlayer.CurrentLevelContext.LevelRestartToCheckpointBehaviour != null && levelsPlayer.CurrentLevelContext.LevelRestartToCheckpointBehaviour.IsSameAsLevelRestart();



        restartLevelToCheckpointBtn.SetActive(canRestartLevelToCheckpoint, 0f);
        // Level restart is hidden when a checkpoint restart exists and respawns at the level
        // start, since both would do the same thing. For example, canRestartLevel true, checkpoint
        // true and same-as-start true gives false.
        restartArenaBtn.SetActive(canRestartLevel && (!canRestartLevelToCheckpoint || (canRestartLevelToCheckpoint && !respawnPointIsLevelStart)), canRestartLevelToCheckpoint ? 0 : 0.35f);

        buttonsController.Restart();
        navigation.Restart();
        // Navigation is enabled in the entry animation's finish callback, not right away.
        entryAnimation.Show(onFinished: navigation.Enable);
        gameplayKeychainsUI.UpdateDisplay();

        DefaultLevel currentLevel = levelsPlayer.CurrentLevel as DefaultLevel;

        // The challenge panel appears only for a DefaultLevel whose keychain is still locked; any
        // other level type, a null level or an unlocked keychain hides it.
        if (currentLevel != null && currentLevel.KeychainToUnlock != null && !currentLevel.KeychainToUnlock.Unlocked)
        {
            challengeUI.SetKeychainChallenge(currentLevel.KeychainToUnlock, currentLevel.KeychainUnlockCondition);
        }
        else
        {
            challengeUI.Hide();
        }

        Keychain[] allKeychainsData = GameManager.Instance.GameConfig.Keychains;
        bool keychainsMechanicAvailable = GameManager.Instance.IsKeychainsMechanicAvailable();

        changeKeychainsBtnSlot.gameObject.SetActive(keychainsMechanicAvailable);
        // The slot follows whether the mechanic is available, and the button inside it is active
        // only while a level is loaded.
        changeKeychainsBtn.SetActive(levelsPlayer.CurrentLevel != null, 0.35f);




        Show();

        screenManager.PushScreen(this, new SimpleScreenStackBehaviour(Hide, Show, Close));
    }

    private void Hide()
    {
        Hide(false);
    }

    /// <summary>
    /// Counterpart of Show: pauses navigation and removes this screen's input context, which Show
    /// starts again.
    /// </summary>
    private void Hide(bool instant = false)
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

        navigation.Pause();
        inputsDispatcher.RemoveContext(this);
    }

    private void Show()
    {
        shown = true;
        entryAnimation.Show();
        buttonsController.ClearSelectedButton();
        navigation.Unpause();
        inputsDispatcher.StartContext(this);
    }

    public void Close()
    {
        Hide();
    }
}
