/*
 * Runs the screen where the player picks keychains for a level by filling a small row of slots
 * from a grid. Start runs once: it builds the unapplied-changes popup, wires the buttons and grid
 * items, and hides the panel unless the screen was already opened. OpenUsingScreenManager then
 * loads the playthrough's state, pushes the screen on the given ScreenManager and takes a snapshot
 * of the slot contents. Toggling a grid item changes the slots, and each change is copied back
 * onto the grid's selected markers. Back confirms, asks through the popup when the slots differ
 * from the snapshot, or closes unconfirmed; Next only passes the selection to onContinue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MibeNo.Audio;
using MibeNo.UI.ScreensManagement;
using UnityEngine;
using UnityEngine.Localization;

public class KeychainsSelectScreen : MonoBehaviour, IScreen
{
    /// <summary>
    /// When set, Back confirms the current slots at once and never shows the unapplied-changes
    /// popup.
    /// </summary>
    [SerializeField] bool autoConfirmOnBack;

    [Space]
    [SerializeField] GameConfig gameConfig;
    [SerializeField] FloatingButton backBtn;
    [SerializeField] FloatingButton nextBtn;
    [SerializeField] HintsPanelController hintsController;
    [SerializeField] SidewaysSlideAnimationMB sidewaysSlideAnimation;

    [SerializeField] LocalizedString selectDeselectLString;

    [SerializeField] TMPro.TextMeshProUGUI chapterName;
    [SerializeField] LevelItem levelItem;
    [SerializeField] KeychainsSlots keychainsSlots;
    [SerializeField] KeychainItemsGrid keychainItemsGrid;
    [SerializeField] KeychainDescription keychainDescription;
    [SerializeField] SoundEffect keychainUnlockedSound;

    [SerializeField] GameObject levelRestartWarning;

    [Space]
    [SerializeField] PopupCreator popupCreator;
    [SerializeField] PopupManager popupManager;
    [SerializeField] PopupTemplate unappliedChangesPopupTemplate;
    [SerializeField] RectTransform unappliedChangesPopupContent;
    [SerializeField] GameObject unappliedChangesPopupLevelRestartWarning;

    [SerializeField] LocalizedString applyLString;
    [SerializeField] LocalizedString discardLString;

    // * * * * * Private fields * * * * *

    RectTransform rectTransform;

    ScreenManager currentScreenManager;

    InputsDispatcher inputsDispatcher;
    bool inputsAllowed;
    bool popupClosedThisFrame;

    /// <summary>
    /// Null until Start or OpenUsingScreenManager runs first; Start hides the panel only while this
    /// is still null, so an open that happens before Start is not undone.
    /// </summary>
    bool? isOpen;

    /// <summary>
    /// Cleared inside Close before it is invoked, so one open reports its close result at most
    /// once.
    /// </summary>
    Action<CloseResult> onClose;
    Action<Keychain[]> onContinue;

    Level level;

    IPopup unappliedChangesPopup;

    /// <summary>
    /// Slot contents in slot order, including nulls for empty or locked slots; Back compares the
    /// live slots against it.
    /// </summary>
    Keychain[] initialSelectedKeychains;

    // * * * * * Methods * * * * *

    void Awake()
    {
        // Grid navigation and the inputsAllowed gate follow the slide animation, so presses are
        // ignored while the panel is moving or hidden. On enable, the level's keychain to unlock
        // gets hover focus first; otherwise the first unlocked item is hovered only for gamepad
        // users.
        sidewaysSlideAnimation.OnEnableInteraction += () =>
        {
            inputsAllowed = true;
            keychainItemsGrid.EnableNavigation();

            if (level is DefaultLevel defaultLevel && defaultLevel.KeychainToUnlock != null)
            {
                keychainItemsGrid.HoverKeychain(defaultLevel.KeychainToUnlock);
            }
            else if (Singleton<InputManager>.GetInstance().IsUsingGamepad())
            {
                keychainItemsGrid.HoverFirstUnlocked();
            }
        };
        sidewaysSlideAnimation.OnDisableInteraction += () =>
        {
            inputsAllowed = false;
            keychainItemsGrid.DisableNavigation();
        };
    }

    void Start()
    {
        // The popup is built once and reused on every Back; Apply closes confirmed and Discard
        // closes unconfirmed, each after hiding the popup.
        unappliedChangesPopup = popupCreator.SetupTemplate(unappliedChangesPopupTemplate, popupManager.transform,
            new PopupCreator.PopupConfig(new[]
            {
                new PopupCreator.ButtonAction(applyLString, () =>
                {
                    popupManager.Hide();
                    CloseConfirmed();
                }, PopupCreator.ButtonAction.Type.Primary),
                new PopupCreator.ButtonAction(discardLString, () =>
                {
                    popupManager.Hide();
                    CloseUnconfirmed();
                }, PopupCreator.ButtonAction.Type.Secondary, null, true)
            }, inputsDispatcher));

        if (isOpen == null)
        {
            isOpen = false;
            sidewaysSlideAnimation.HideInstant();
        }

        // SequenceEqual compares slot by slot, so moving a keychain to another slot counts as a
        // change even when the set is the same; for example [A, B, null] against a snapshot of [B,
        // A, null] opens the popup.
        backBtn.OnClicked += () =>
        {
            if (autoConfirmOnBack)
            {
                CloseConfirmed();
            }
            else if (!keychainsSlots.Slots.Select(x => x.Keychain).SequenceEqual(initialSelectedKeychains))
            {
                popupManager.ShowPopup(unappliedChangesPopup, inputsDispatcher);
            }
            else
            {
                CloseUnconfirmed();
            }
        };
        // Next does not close the screen; it only hands the selection, without empty slots, to
        // onContinue.
        nextBtn.OnClicked += NotifyKeychainsConfirmed;


        InputActionsSystem.InputActionsHandler actionsHandler = Singleton<InputManager>.GetInstance().ActionsHandler;
        hintsController.CreateHint(actionsHandler.UI_Select, selectDeselectLString);
        backBtn.SetInputIcon(actionsHandler.UI_Back);
        nextBtn.SetInputIcon(actionsHandler.UI_StartGame);

        // Three slots are wired so the slots exist before the first open; OpenUsingScreenManager
        // resizes them by difficulty.
        SetupSlots(3);

        keychainItemsGrid.SetKeychains(gameConfig.Keychains);
        // Grid items are indexed in step with gameConfig.Keychains, so the grid must hold at least
        // that many items. Hover start and end both rerun UpdateDescription, which rereads what is
        // hovered instead of using the event's source.
        for (int i = 0; i < gameConfig.Keychains.Length; i++)
        {
            KeychainItem item = keychainItemsGrid.Items[i];
            item.SetKeychain(gameConfig.Keychains[i]);
            item.OnClicked += () => ToggleKeychain(item.Keychain);
            item.OnHoverStart += UpdateDescription;
            item.OnHoverEnd += UpdateDescription;
        }
        keychainItemsGrid.DisableNavigation();
    }

    void SetupSlots(int slotsCount)
    {
        keychainsSlots.SetSlotsCount(slotsCount);
        // SetupSlots runs on every open over pooled slot objects, so each handler is removed
        // before it is added to keep it attached only once.
        foreach (KeychainSlotItem item in keychainsSlots.Slots)
        {
            item.OnHoverStart -= UpdateDescription;
            item.OnHoverStart += UpdateDescription;
            item.OnHoverEnd -= UpdateDescription;
            item.OnHoverEnd += UpdateDescription;
        }
    }

    void UpdateDescription()
    {
        // A hovered slot that holds a keychain wins over the grid; a hovered empty slot falls
        // through to the grid, and with nothing hovered the description is cleared. The second
        // argument is true for keychains not yet unlocked.
        KeychainSlotItem slotItem = keychainsSlots.Slots.FirstOrDefault(x => x.Hovered && x.Keychain != null);
        if (slotItem != null)
        {
            keychainDescription.SetKeychain(slotItem.Keychain, !slotItem.Keychain.Unlocked);
            return;
        }

        KeychainItem item = keychainItemsGrid.Items.FirstOrDefault(x => x.Hovered);
        if (item != null)
        {
            keychainDescription.SetKeychain(item.Keychain, !item.Keychain.Unlocked);
            return;
        }

        keychainDescription.SetKeychain(null, false);
    }

    void OnDestroy()
    {
        Singleton<InputManager>.GetInstance().ActionsHandler.UI_StartGame.Performed -= UI_Select_Performed;
    }

    void LateUpdate()
    {
        popupClosedThisFrame = false;
    }

    /// <summary>
    /// Bound to UI_StartGame in Show; when inputs are allowed it acts like pressing Next.
    /// </summary>
    void UI_Select_Performed(InputActionsSystem.ButtonInputContext obj)
    {
        if (inputsAllowed)
        {
            nextBtn.NotifyClicked();
        }
    }

    void Back_Performed(InputActionsSystem.ButtonInputContext obj)
    {
        if (inputsAllowed)
        {
            backBtn.NotifyClicked();
        }
    }

    // * * * * * IScreen implementation * * * * *

    public void OpenUsingScreenManager(ScreenManager screenManager, InputsDispatcher inputsDispatcher, Level level,
        Action<CloseResult> onClose, Action<Keychain[]> onContinue, OpenConfig config = null)
    {
        this.onClose = onClose;
        this.onContinue = onContinue;
        this.level = level;

        currentScreenManager = screenManager;

        this.inputsDispatcher = inputsDispatcher;

        config ??= new OpenConfig();

        isOpen = true;
        // Slots are resized from the playthrough's difficulty before any slot is filled, so the
        // loop below sees the final count.
        keychainItemsGrid.InitInputs(inputsDispatcher, this);
        SetupSlots(GameManager.Instance.GameConfig.AvailableKeychainSlots.GetValue(PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.DifficultyLevel));
        sidewaysSlideAnimation.ShowFromRight();

        levelItem.SetLevel(level);
        chapterName.GetComponent<UnityEngine.Localization.Components.LocalizeStringEvent>().StringReference = level.Chapter.LocalizedName;

        levelRestartWarning.gameObject.SetActive(config.ShowLevelRestartWarning);
        unappliedChangesPopupLevelRestartWarning.SetActive(config.ShowLevelRestartWarning);

        for (int i = 0; i < gameConfig.Keychains.Length; i++)
        {
            keychainItemsGrid.Items[i].SetKeychain(gameConfig.Keychains[i]);
        }


        // The stack behaviour is given HideLeft, a callback that slides the screen back in from
        // the left, and CloseUnconfirmed.
        screenManager.PushScreen(this, new SimpleScreenStackBehaviour(HideLeft, () =>
        {
            Show(true);
        }, CloseUnconfirmed));

        // Keychains that are unlocked but not yet noticed are marked noticed here, so their unlock
        // animation plays on one open only; the sound plays once however many are found.
        bool unlockedNewKeychain = false;
        foreach (KeychainItem item in keychainItemsGrid.Items)
        {
            Keychain keychain = item.Keychain;
            if (keychain.Unlocked && !keychain.Noticed)
            {
                keychain.SetNoticed(true);
                item.ShowUnlockAnimation();
                unlockedNewKeychain = true;
            }
        }

        if (unlockedNewKeychain)
        {
            keychainUnlockedSound.Play();
        }

        Keychain[] savedKeychains = PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.SelectedKeychains;
        // A locked slot shows the chapter found through SlotsUnlockChaptersIndices at its index;
        // an unlocked slot takes the saved keychain at that index, or null when the saved array is
        // shorter, e.g. two saved keychains and three open slots leave slot 2 empty.
        for (int i = 0; i < keychainsSlots.Slots.Count; i++)
        {
            if (!GameManager.Instance.IsKeychainSlotUnlocked(i))
            {
                keychainsSlots.Slots[i].SetLocked(GameManager.Instance.GetAllChapters()[gameConfig.SlotsUnlockChaptersIndices[i]]);
            }
            else
            {
                keychainsSlots.Slots[i].SetKeychain(savedKeychains.ElementAtOrDefault(i));
            }
        }

        // The snapshot is taken after the saved selection is applied, so an untouched screen
        // compares equal on Back.
        initialSelectedKeychains = keychainsSlots.Slots.Select(x => x.Keychain).ToArray();

        UpdateBasedOnKeychainSlots();

        foreach (KeychainItem item in keychainItemsGrid.Items)
        {
            item.SetLocked(!item.Keychain.Unlocked);
        }

        Show(false);
    }

    /// <summary>
    /// Hides to the left and pops the screen without invoking onClose; a call made while already
    /// closed does nothing.
    /// </summary>
    public void CloseToLeft()
    {
        if (isOpen == false)
            return;

        HideLeft();
        OnCloseCommon(false);
    }

    void Close(CloseResult closeResult)
    {
        if (isOpen == false)
            return;

        HideRight();
        OnCloseCommon();
        // The callback is detached before it runs, so it cannot fire twice for the same open.
        Action<CloseResult> onCloseTmp = onClose;
        onClose = null;
        onCloseTmp?.Invoke(closeResult);
    }

    void CloseConfirmed()
    {
        // Both close paths pass the current selection without empty slots; only the confirmation
        // flag differs.
        Close(new CloseResult(true, GetSelectedKeychains()));
    }

    void CloseUnconfirmed()
    {
        Close(new CloseResult(false, GetSelectedKeychains()));
    }

    void OnCloseCommon(bool useDefaultScreenCloseBehaviour = true)
    {
        isOpen = false;
        currentScreenManager.PopScreen(this);
        currentScreenManager = null;
    }

    // * * * * * Other * * * * *

    void NotifyKeychainsConfirmed()
    {
        // Empty slots are dropped, so slots [A, null, B] give [A, B].
        Keychain[] selectedKeychains = keychainsSlots.Slots
            .Where(slot => slot.Keychain != null)
            .Select(slot => slot.Keychain)
            .ToArray();

        onContinue?.Invoke(selectedKeychains);
    }

    List<Keychain> GetSelectedKeychains()
    {
        return keychainsSlots.Slots
            .Where(slot => slot.Keychain != null)
            .Select(slot => slot.Keychain)
            .ToList();
    }

    void Show(bool fromLeft)
    {
        if (fromLeft)
            sidewaysSlideAnimation.ShowFromLeft();
        else
            sidewaysSlideAnimation.ShowFromRight();

        // The input context and both bindings are added on every show and removed in HideCommon,
        // so they stay active only while the screen is displayed.
        inputsDispatcher.StartContext(this);
        inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_StartGame, UI_Select_Performed);
        inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back, Back_Performed);
    }

    void HideLeft()
    {
        sidewaysSlideAnimation.HideToLeft();
        HideCommon();
    }

    void HideRight()
    {
        sidewaysSlideAnimation.HideToRight();
        HideCommon();
    }

    void HideCommon()
    {
        inputsDispatcher.RemoveContext(this);
        inputsDispatcher.UnsubscribeFromInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_StartGame, UI_Select_Performed);
        inputsDispatcher.UnsubscribeFromInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back, Back_Performed);
    }


    // * * * * * Utility for other scripts * * * * *

    public void ToggleKeychain(Keychain keychain)
    {
        // The grid's selected markers are refreshed straight after each toggle.
        keychainsSlots.ToggleKeychain(keychain);
        UpdateBasedOnKeychainSlots();
    }

    public void UpdateBasedOnKeychainSlots()
    {
        foreach (KeychainItem item in keychainItemsGrid.Items)
        {
            // An item is marked selected when any slot holds the same keychain, so its marker
            // follows moves and removals.
            var selected = keychainsSlots.Slots.Any(x => x.Keychain == item.Keychain);
            item.SetKeychainSelected(selected);
        }
    }

    // * * * * * Other classes * * * * *
    public class OpenConfig
    {
        /// <summary>
        /// Controls both the on-screen restart warning and the popup's copy of it.
        /// </summary>
        public bool ShowLevelRestartWarning { get; set; }
    }

    public class CloseResult
    {
        /// <summary>
        /// True only for Apply or an auto-confirmed Back; Discard and the CloseUnconfirmed callback
        /// given to the screen stack report false.
        /// </summary>
        public bool ConfirmedKeychains { get; }
        public List<Keychain> SelectedKeychains { get; }

        public CloseResult(bool confirmedKeychains, List<Keychain> selectedKeychains)
        {
            ConfirmedKeychains = confirmedKeychains;
            SelectedKeychains = selectedKeychains;
        }
    }
}
