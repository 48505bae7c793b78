/*
 * Builds the end-of-demo popup. It localizes three paragraphs, injecting rich-text tags through
 * named parameters, and joins them into one message. It then passes the title, the message, three
 * buttons and a map from link tags to actions to PopupCreator.Create, parenting the popup under
 * the gameplay UI's demo-finished popup manager. Only the OK button calls the caller's onClose;
 * the other two buttons and the in-text links call OpenWishlistPage and OpenSurveyPage. After
 * creation, Buttons[1] and Buttons[2] get the accent theme, matching the wishlist and feedback
 * positions in buttonActions, so keep them in step if that array is reordered.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Localization;

public class DemoFinishedPopupCreator : MonoBehaviour
{
    [SerializeField] private PopupCreator popupCreator;
    [SerializeField] private GameplayUI gameplayUI;

    [Space]
    [SerializeField] private LocalizedString thanksLString;
    /// <summary>
    /// The localized entry gets {HighlightStart} and {HighlightEnd} filled from wishlistParams,
    /// which wraps the clickable part in a link tag.
    /// </summary>
    [SerializeField] private LocalizedString wishlistLString;
    /// <summary>
    /// Filled from feedbackParams: the Highlight1 placeholders become bold tags, the Highlight2
    /// placeholders wrap the survey link, and {Email} becomes the colored contact address in
    /// parentheses.
    /// </summary>
    [SerializeField] private LocalizedString feedbackLString;

    [SerializeField] private LocalizedString demoCompletedTitleLString;
    [SerializeField] private LocalizedString wishlistBtnLString;
    [SerializeField] private LocalizedString feedbackBtnLString;
    [SerializeField] private LocalizedString okLString;

    [SerializeField] private Sprite btnAccentSprite;
    [SerializeField] private Sprite btnHoverAccentSprite;

    /// <summary>
    /// The overall logic is that this popup is blocking and has to be closed manually.
    /// It should never be closed due to game restarting or exiting.
    /// Thus, we always instantiate everything under the PopupManager's transform.
    /// </summary>
    public IPopup CreatePopup(System.Action onClose)
    {
        // The link tags that will be used for the links in the text.
        string wishlistLinkTag = "wishlist";
        // Each tag string is used twice, inside the <link=...> markup and as a key in LinkActions,
        // so both must keep the same text for a clicked link to match its action.
        string surveyLinkTag = "survey";
        string email = "contact@studio.example";

        // The parameters for the text.
        Dictionary<string, string> wishlistParams = new Dictionary<string, string>
        {
            { "HighlightStart", "<link=" + wishlistLinkTag + ">" },
            { "HighlightEnd", "</link>" },
        };
        Dictionary<string, string> feedbackParams = new Dictionary<string, string>
        {
            { "Highlight1Start", "<b>" },
            { "Highlight1End", "</b>" },
            { "Highlight2Start", "<link=" + surveyLinkTag + ">" },
            { "Highlight2End", "</link>" },
            { "Email", $"(<color=#AAEEFF>{email}</color>)" }
        };

        // Localize the text.
        StringBuilder popupTextSb = new StringBuilder();
        popupTextSb.AppendLine(thanksLString.GetLocalizedString());
        // The empty AppendLine calls leave a blank line between the thanks, wishlist and feedback
        // paragraphs, and the last AppendLine leaves a trailing newline.
        popupTextSb.AppendLine();
        popupTextSb.AppendLine(wishlistLString.GetLocalizedString(wishlistParams));
        popupTextSb.AppendLine();
        popupTextSb.AppendLine(feedbackLString.GetLocalizedString(feedbackParams));

        // Create the popup.
        var popup = popupCreator.Create(gameplayUI.DemoFinishedPopupManager.transform, new PopupCreator.PopupConfig(

        buttonActions: new PopupCreator.ButtonAction[]
        {
            new PopupCreator.ButtonAction(okLString.GetLocalizedString(), action: () => onClose?.Invoke()),
            new PopupCreator.ButtonAction(wishlistBtnLString.GetLocalizedString(), action: SteamLinks.OpenWishlistPage,
            actionType: PopupCreator.ButtonAction.Type.Tertiary),
            new PopupCreator.ButtonAction(feedbackBtnLString.GetLocalizedString(), action: SteamLinks.OpenSurveyPage,
            actionType: PopupCreator.ButtonAction.Type.Quarternary),
        },
        
        inputsDispatcher: Singleton<GameplayManager>.GetInstance().InputsDispatcher)
        {
            Title = demoCompletedTitleLString.GetLocalizedString(),
            Message = popupTextSb.ToString(),
            LinkActions = new Dictionary<string, System.Action>
            {
                { wishlistLinkTag, SteamLinks.OpenWishlistPage },
                { surveyLinkTag, SteamLinks.OpenSurveyPage }
            }
        });

        (popup.Buttons[1] as FloatingButton).SetTheme(btnAccentSprite, btnHoverAccentSprite, 2f);
        (popup.Buttons[2] as FloatingButton).SetTheme(btnAccentSprite, btnHoverAccentSprite, 2f);

        // Return the result popup.
        return popup;
    }
}
