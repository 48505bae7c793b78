/*
 * Builds tutorial popups that pair a video clip with localized text inside a template-based popup
 * with a single OK button. It lives as a ScriptableObject asset holding the popup creator, the
 * content prefab and the OK label. The returned wrapper adapts the template popup to the IPopup
 * interface and can add more close listeners after creation.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Video;
using System;
using PopupTemplateBased = PopupCreator.TemplateBasedPopup;
using static PopupCreator;


[CreateAssetMenu(menuName = "UI/Tutorial popups creator")]
public class TutorialPopupsCreator : ScriptableObject
{
    [SerializeField] private PopupCreator popupCreator;
    [SerializeField] private TutorialPopupContent tutorialPopupContentPrefab;
    [SerializeField] private LocalizedString okLString;


    public TutorialPopup CreateVideoTutorialPopup(TutorialPopupContentData contentData, Transform parent, InputsDispatcher inputsDispatcher, Action onClosed, VideoPlayer videoPlayer)
    {
        var content = Instantiate(tutorialPopupContentPrefab);

        // The content is filled and activated before it is handed to the popup creator as custom
        // content.
        content.SetContents(contentData.VideoClip, contentData.Text.CreateLocalizedString(), videoPlayer);
        content.Activate();

        var popup = popupCreator.CreateWithCustomContent(parent, content.GetComponent<RectTransform>(),
            new[]
            {
                new ButtonAction(okLString, () =>
                {
                    content.Deactivate();
                    onClosed?.Invoke();
                }, ButtonAction.Type.Primary)
            }, contentData.Title, inputsDispatcher);

        // The popup ignores input for 0.3 s after appearing.
        popup.SetNontinteractablePeriodOnShow(0.3f);

        // The listener adder combines onto the same captured onClosed variable the OK button
        // reads, so AddOnClosedListener affects what OK invokes.
        return new TutorialPopup(popup, (Action action) => onClosed += action);
    }


    /// <summary>
    /// Passes Hide, SetInteractable, Show and Buttons straight to the wrapped template popup.
    /// </summary>
    public class TutorialPopup : IPopup
    {
        private readonly PopupTemplateBased templateBasedPopup;
        private readonly Action<Action> addOnClosedListener;

        public IButton[] Buttons => templateBasedPopup.Buttons;


        public TutorialPopup(PopupTemplateBased templateBasedPopup, Action<Action> addOnClosedListener)
        {
            this.templateBasedPopup = templateBasedPopup;
            this.addOnClosedListener = addOnClosedListener;
        }


        public void Hide()
        {
            templateBasedPopup.Hide();
        }

        public void SetInteractable(bool interactable)
        {
            templateBasedPopup.SetInteractable(interactable);
        }

        public void Show(InputsDispatcher inputsDispatcher)
        {
            templateBasedPopup.Show(inputsDispatcher);
        }

        public void AddOnClosedListener(Action action)
        {
            addOnClosedListener(action);
        }
    }
}
