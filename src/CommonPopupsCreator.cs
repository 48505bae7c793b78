/*
 * Builds the game's recurring popups (exit to desktop, exit to menu, yes/no, OK and game
 * completed) by turning the serialized localized labels and the caller's callbacks into
 * PopupCreator.ButtonAction arrays and a PopupConfig, then passing them to the referenced
 * PopupCreator. Each method returns the created popup still hidden, because PopupCreator hides
 * every popup it creates, so the caller must show it. The order of each button array sets both the
 * layout order and the index into the popup's Buttons. The Type given to each button picks the
 * input that triggers it: Primary maps to select, Secondary to back and Tertiary to the first
 * extra action.
 */
using System;
using DG.Tweening;
using InputActionsSystem;
using InputActionsSystem.UnitySteamHybrid;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// As a ScriptableObject asset, its label strings and accent sprites are set in the inspector and
/// shared by whatever references the asset.
/// </summary>
[CreateAssetMenu(menuName = "UI/Common popups creator")]
public class CommonPopupsCreator : ScriptableObject
{
    [SerializeField]
    private PopupCreator popupCreator;
    [SerializeField]
    private LocalizedString exitToDesktopTitleLString;
    [SerializeField]
    private LocalizedString exitToDesktopDescLString;
    [SerializeField]
    private LocalizedString exitToMenuTitleLString;
    [SerializeField]
    private LocalizedString exitLString;
    [SerializeField]
    private LocalizedString backLString;
    [SerializeField]
    private LocalizedString yesLString;
    [SerializeField]
    private LocalizedString noLString;
    [SerializeField]
    private LocalizedString okLString;
    [SerializeField]
    private LocalizedString surveyLString;
    [SerializeField]
    private LocalizedString gameCompletedTitleLString;
    [SerializeField]
    private LocalizedString gameCompletedMessageLString;
    /// <summary>
    /// These two sprites are used only to restyle the survey button of the exit-to-desktop popup.
    /// </summary>
    [SerializeField]
    private Sprite btnAccentSprite;
    [SerializeField]
    private Sprite btnAccentHoverSprite;

    public IPopup CreateExitToDesktopPopup(Transform parent, Action exitAction, Action backAction, InputsDispatcher inputsDispatcher)
    {
        PopupCreator.ButtonAction[] customButtonActions;
        // This one flag decides both whether the survey button is added and whether the accent
        // theme is applied below, so the two steps stay in agreement.
        bool surveyEnabled = SymbolActivatedFeatures.ShouldBeActive(true, true);
        if (surveyEnabled)
        {
            customButtonActions = new[]
            {
                new PopupCreator.ButtonAction(exitLString, exitAction, PopupCreator.ButtonAction.Type.Primary),
                new PopupCreator.ButtonAction(surveyLString, () => {
                    // The survey choice opens the survey page and then also runs the exit
                    // callback, so picking it exits as well; a null exitAction is skipped here.
                    SteamLinks.OpenSurveyPage();
                    exitAction?.Invoke();
                }, PopupCreator.ButtonAction.Type.Tertiary),
                new PopupCreator.ButtonAction(backLString, backAction, PopupCreator.ButtonAction.Type.Secondary)
            };
        }
        else
        {
            customButtonActions = new[]
            {
                new PopupCreator.ButtonAction(exitLString, exitAction, PopupCreator.ButtonAction.Type.Primary),
                new PopupCreator.ButtonAction(backLString, backAction, PopupCreator.ButtonAction.Type.Secondary)
            };
        }

        var createdPopup = popupCreator.Create(parent, new PopupCreator.PopupConfig(customButtonActions, inputsDispatcher)
            {
                LocalizedTitle = exitToDesktopTitleLString,
                LocalizedMessage = exitToDesktopDescLString,
            });
        // Index 1 is the survey button because Buttons keeps the order of customButtonActions
        // (Exit, Survey, Back); reordering that array means changing this index.
        if (surveyEnabled)
        {
            ((FloatingButton)createdPopup.Buttons[1]).SetTheme(btnAccentSprite, btnAccentHoverSprite, 2f);
        }
        return createdPopup;
    }

    public IPopup CreateExitToMenuPopup(Transform parent, Action exitAction, Action backAction, InputsDispatcher inputsDispatcher)
    {
        var popup = popupCreator.Create(parent, new PopupCreator.PopupConfig(
                new[]
                {
                    new PopupCreator.ButtonAction(exitLString, exitAction, PopupCreator.ButtonAction.Type.Primary),
                    new PopupCreator.ButtonAction(backLString, backAction, PopupCreator.ButtonAction.Type.Secondary)
                }, inputsDispatcher)
            {
                // The exit-to-menu popup reuses the desktop description as its message, so only
                // the title differs.
                LocalizedTitle = exitToMenuTitleLString,
                LocalizedMessage = exitToDesktopDescLString
            }
        );
        return popup;
    }

    public IPopup CreateYesNoPopup(Transform parent, LocalizedString title, LocalizedString message, Action yesAction, Action noAction, InputsDispatcher inputsDispatcher)
    {
        // Yes is Primary (select input) and No is Secondary (back input), so pressing back answers
        // no.
        return popupCreator.Create(parent, new PopupCreator.PopupConfig(new []
        {
            new PopupCreator.ButtonAction(yesLString, yesAction, PopupCreator.ButtonAction.Type.Primary),
            new PopupCreator.ButtonAction(noLString, noAction, PopupCreator.ButtonAction.Type.Secondary),
        }, inputsDispatcher)
        {
            LocalizedMessage = message,
            LocalizedTitle = title
        });
    }

    public PopupCreator.TemplateBasedPopup CreateOkPopup(Transform parent, LocalizedString title, LocalizedString message, Action okAction, InputsDispatcher inputsDispatcher)
    {
        // The single OK button is Primary, so only the select input triggers it from the keyboard
        // or gamepad.
        return popupCreator.Create(parent, new PopupCreator.PopupConfig(new []
        {
            new PopupCreator.ButtonAction(okLString, okAction, PopupCreator.ButtonAction.Type.Primary),
        }, inputsDispatcher)
        {
            LocalizedMessage = message,
            LocalizedTitle = title
        });
    }

    public PopupCreator.TemplateBasedPopup CreateGameCompletedPopup(Transform parent, InputsDispatcher inputsDispatcher, Action onClosed)
    {
        // The onClosed callback is wired as the action of the only button, which is bound to the
        // select input.
        return popupCreator.Create(parent, new PopupCreator.PopupConfig(new []
        {
            new PopupCreator.ButtonAction(okLString, onClosed, PopupCreator.ButtonAction.Type.Primary),
        }, inputsDispatcher)
        {
            LocalizedMessage = gameCompletedMessageLString,
            LocalizedTitle = gameCompletedTitleLString
        });
    }
}
