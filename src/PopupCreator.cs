/*
 * Instantiates a PopupTemplate prefab, creates one FloatingButton per ButtonAction, wires each
 * button's click to its callback and, when it has a Type, to an input action, then lets a fill
 * delegate place the text or custom content and the buttons into the template. An input
 * subscription goes to the button's ActionReference if it has one; otherwise to the
 * InputsDispatcher, keyed by the template instance; otherwise straight to the input action's
 * Performed event. Each subscription records an undo step, and the template runs these steps from
 * OnDestroy. The result is wrapped in a TemplateBasedPopup. It starts hidden, and its Show and
 * Hide toggle the template and start or remove the dispatcher context owned by that template
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InputActionsSystem.UnitySteamHybrid;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

[CreateAssetMenu(menuName = "UI/Popup creator")]
public class PopupCreator : ScriptableObject
{
    [SerializeField]
    private PopupTemplate popupTemplatePrefab;
    [SerializeField]
    private FloatingButton buttonPrefab;


    /// <summary>
    /// Custom content replaces the default message text; the buttons get the same click and input
    /// wiring as every other popup.
    /// </summary>
    public TemplateBasedPopup CreateWithCustomContent(Transform parent, RectTransform customContent, ButtonAction[] buttonActions, LocalizedString titleLString, InputsDispatcher inputsDispatcher, Action onBack = null)
    {
        return Create(parent, (popupTemplate, buttons) =>
        {
            popupTemplate.Fill(customContent, buttons, titleLString);
        }, buttonActions, inputsDispatcher);
    }

    public TemplateBasedPopup Create(Transform parent, PopupConfig defaultContentConfig)
    {
        var popupTemplateInstance = Instantiate(popupTemplatePrefab, parent);
        return SetupTemplate(popupTemplateInstance, parent, defaultContentConfig);
    }

    /// <summary>
    /// Public so that an already existing template instance can get the same wiring as a freshly
    /// instantiated one.
    /// </summary>
    public TemplateBasedPopup SetupTemplate(PopupTemplate popupTemplateInstance, Transform parent, PopupConfig defaultContentConfig)
    {
        return Create(popupTemplateInstance, parent, (popupTemplate, buttons) =>
        {
            // A localized message takes precedence. Only when it is null are the plain Message and
            // Title strings used.
            if (defaultContentConfig.LocalizedMessage != null)
            {
                popupTemplate.Fill(defaultContentConfig.LocalizedMessage, buttons,
                defaultContentConfig.LocalizedTitle,
                defaultContentConfig.LinkActions,
				defaultContentConfig.InputsDispatcher
                );
            }
            else
            {
                popupTemplate.Fill(defaultContentConfig.Message, buttons,
                defaultContentConfig.Title,
                defaultContentConfig.LinkActions,
				defaultContentConfig.InputsDispatcher
                );
            }
            // After a plain-string fill, a non-null LocalizedTitle still overrides the title. For
            // example, Message "Saved" with Title null and LocalizedTitle set gives a plain body
            // under a localized title.
            if (defaultContentConfig.LocalizedTitle != null)
            {
                popupTemplate.SetLocalizedTitle(defaultContentConfig.LocalizedTitle);
            }
        }, defaultContentConfig.ButtonActions, defaultContentConfig.InputsDispatcher);
    }

    private TemplateBasedPopup Create(Transform parent, Action<PopupTemplate, FloatingButton[]> popupFillImpl, ButtonAction[] buttonActions, InputsDispatcher inputsDispatcher)
    {
        var popupTemplateInstance = Instantiate(popupTemplatePrefab, parent);
        return Create(popupTemplateInstance, parent, popupFillImpl, buttonActions, inputsDispatcher);
    }

    private TemplateBasedPopup Create(PopupTemplate popupTemplateInstance, Transform parent, Action<PopupTemplate, FloatingButton[]> popupFillImpl, ButtonAction[] buttonActions, InputsDispatcher inputsDispatcher)
    {
        // Collects the undo steps for every input subscription made below; they run when the
        // template GameObject is destroyed.
        List<Action> cleanUpActions = new List<Action>();
        // Assigned only at the end. The ActionCallback closures read it later, when input arrives,
        // so they see the finished popup.
        TemplateBasedPopup templateBasedPopup = null;
        
        // ToArray forces the lazy Select to run once, so each button is instantiated exactly once
        // and in action order.
        FloatingButton[] buttons = buttonActions.Select(x =>
        {
            // Created without a parent; the fill step moves it into the template's button layout.
            var button = Instantiate(buttonPrefab);
            
            var contentComponent = button.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            // The button's text child must carry a LocalizeStringEvent for localized labels;
            // otherwise the raw Text is written directly.
            if (x.LocalizedText != null)
            {
                contentComponent.GetComponent<LocalizeStringEvent>().StringReference = x.LocalizedText;
            }
            else
            {
                contentComponent.text = x.Text;
            }
            
            button.OnClicked += x.Action.Invoke;

            button.respectCanvasGroup = false;

            // Buttons of Type None get no input icon and no input binding, only mouse or touch
            // clicks. The two-argument ButtonAction constructor leaves Type at None.
            if (x.ActionType != ButtonAction.Type.None)
            {
                AdaptiveInputActionIcon actionIcon = button.GetComponentInChildren<AdaptiveInputActionIcon>(true);
                actionIcon.gameObject.SetActive(true);

                // Primary maps to UI_Select, Secondary to UI_Back, Tertiary to UI_Action1 and
                // Quarternary to UI_Action2. Any other value throws and aborts creation of the
                // whole popup.
                UniversalButtonAction inputAction = x.ActionType switch
                {
                    ButtonAction.Type.Primary => InputManager.GetInstance().ActionsHandler.UI_Select,
                    ButtonAction.Type.Secondary => InputManager.GetInstance().ActionsHandler.UI_Back,
                    ButtonAction.Type.Tertiary => InputManager.GetInstance().ActionsHandler.UI_Action1,
                    ButtonAction.Type.Quarternary => InputManager.GetInstance().ActionsHandler.UI_Action2,
                    _ => throw new NotImplementedException("Popup action type input action not implemented"),
                };
                actionIcon.SetAction(inputAction);
                // Discards the input context and routes to the local ActionCallback below, so
                // every input path goes through the same guard.
                Action<InputActionsSystem.ButtonInputContext> subscribedAction = _ => ActionCallback();

                // Priority of input sources: an explicit ActionReference, then the dispatcher,
                // then the raw input event.
                if (x.ActionController != null)
                {
                    x.ActionController.Subscribe(ActionCallback);
                    cleanUpActions.Add(() => x.ActionController.Unsubscribe(ActionCallback));
                }
                else if (inputsDispatcher != null)
                {
                    // A back-flagged button bound to a non-back input also listens to UI_Back. For
                    // example, a Primary button with IsBackAction responds to both select and
                    // back.
                    if (x.IsBackAction && inputAction != InputManager.GetInstance().ActionsHandler.UI_Back)
                    {
                        // Subscriptions are keyed by the template instance, the same object that
                        // TemplateBasedPopup passes to StartContext and RemoveContext.
                        inputsDispatcher.SubscribeToInputPerformed(popupTemplateInstance, InputManager.GetInstance().ActionsHandler.UI_Back, subscribedAction); 
                    }
                    inputsDispatcher.SubscribeToInputPerformed(popupTemplateInstance, inputAction, subscribedAction);
                    cleanUpActions.Add(() => inputsDispatcher.UnsubscribeFromInputPerformed(popupTemplateInstance, inputAction, subscribedAction));
                }
                else
                {
                    if (x.IsBackAction && inputAction != InputManager.GetInstance().ActionsHandler.UI_Back)
                    {
                        // In the raw-event path, both the extra back subscription and the main one
                        // get their own removal step.
                        var backInputAction = InputManager.GetInstance().ActionsHandler.UI_Back;
                        backInputAction.Performed += subscribedAction; 
                        cleanUpActions.Add(() => backInputAction.Performed -= subscribedAction);
                    }
                    inputAction.Performed += subscribedAction;
                    cleanUpActions.Add(() => inputAction.Performed -= subscribedAction);
                }

                void ActionCallback()
                {
                    // Input is ignored while the popup is hidden or the button is
                    // non-interactable, for example during the short lockout after Show.
                    if (button.Interactable && templateBasedPopup.Shown)
                    {
                        button.NotifyClicked();
                    }
                }
            }

            return button;
        }).ToArray();
        
        // Runs after all buttons exist, so the template's Buttons array matches the action order.
        popupFillImpl(popupTemplateInstance, buttons);
        
        popupTemplateInstance.AddOnDestroyAction(() =>
        {
            cleanUpActions.ForEach(x => x.Invoke());
        });
        // Buttons are blocked for 0.1 s of real time after each Show.
        popupTemplateInstance.SetNoninteractablePeriodOnShow(0.1f);
        // Every popup starts hidden and must be shown by the caller.
        popupTemplateInstance.HideInstant();

        // The template instance serves as both the visual template and the owner of the dispatcher
        // context.
        templateBasedPopup = new TemplateBasedPopup(popupTemplateInstance, inputsDispatcher, popupTemplateInstance);

        return templateBasedPopup;
    }

    /// <summary>
    /// Holds either localized or plain texts for the body and title. InputsDispatcher can only be
    /// set through the constructor.
    /// </summary>
    public class PopupConfig
    {
        public string Message { get; set; }
        public string Title { get; set; }
        public LocalizedString LocalizedMessage { get; set; }
        public LocalizedString LocalizedTitle { get; set; }
        public Dictionary<string, Action> LinkActions { get; set; }
        public ButtonAction[] ButtonActions { get; set; }
        public InputsDispatcher InputsDispatcher { get; }

        public PopupConfig(ButtonAction[] buttonActions, InputsDispatcher inputsDispatcher)
        {
            ButtonActions = buttonActions;
            this.InputsDispatcher = inputsDispatcher;
        }
    }
    
    /// <summary>
    /// IsBackAction can only be set through the localized-text constructor; the string constructors
    /// leave it false.
    /// </summary>
    public class ButtonAction
    {
        public string Text { get; }
        public LocalizedString LocalizedText { get; }
        public Action Action { get; }
        public Type ActionType { get; }
        public bool IsBackAction { get; }
        public ActionReference ActionController { get; }

        public ButtonAction(string text, Action action)
        {
            Text = text;
            Action = action;
        }
        
        public ButtonAction(string text, Action action, Type actionType, ActionReference actionController = null) : this(text, action)
        {
            ActionType = actionType;
            ActionController = actionController;
        }

        public ButtonAction(LocalizedString localizedText, Action action, Type actionType, ActionReference actionController = null, bool isBackAction = false)
        {
            LocalizedText = localizedText;
            Action = action;
            ActionType = actionType;
            ActionController = actionController;
            IsBackAction = isBackAction;
        }

        public enum Type
        {
            None,
			Primary,
            Secondary,
            Tertiary,
            Quarternary
        }
    }

    public class TemplateBasedPopup : IPopup
    {
        public IButton[] Buttons { get; }
        /// <summary>
        /// Set by Show and Hide and read by each button's input callback to decide whether input
        /// counts.
        /// </summary>
        public bool Shown { get; private set; }
        public bool AnimatedShow
        {
            get
            {
                return popupTemplate.AnimateShow;
            }
            set
            {
                popupTemplate.AnimateShow = value;
            }
        }

        private readonly PopupTemplate popupTemplate;
        private readonly object inputsContextOwner;
        private InputsDispatcher inputsDispatcher;

        public TemplateBasedPopup(PopupTemplate popupTemplate, InputsDispatcher inputsDispatcher, object inputsContextOwner)
        {
            this.popupTemplate = popupTemplate;
            // Takes the template's Buttons array, which the fill step set earlier, so the indices
            // follow the action order.
            Buttons = popupTemplate.Buttons;
            this.inputsDispatcher = inputsDispatcher;
            this.inputsContextOwner = inputsContextOwner;
        }

        public void Hide()
        {
            Shown = false;
            popupTemplate.Hide();
            if (inputsDispatcher != null)
            {
                inputsDispatcher.RemoveContext(inputsContextOwner);
            }
        }

        /// <summary>
        /// A non-null dispatcher argument replaces the one given at creation; null keeps the stored
        /// one. The context is then started on whichever is stored.
        /// </summary>
        public void Show(InputsDispatcher inputsDispatcher)
        {
            Shown = true;
            popupTemplate.Show();
            if (inputsDispatcher != null)
            {
                this.inputsDispatcher = inputsDispatcher;
            }
            this.inputsDispatcher?.StartContext(inputsContextOwner);
        }

        public void SetInteractable(bool interactable)
        {
            popupTemplate.SetInteractable(interactable);
        }

        public void SetNontinteractablePeriodOnShow(float period)
        {
            popupTemplate.SetNoninteractablePeriodOnShow(period);
        }

        /// <summary>
        /// Removes the input context before destroying. Destroying the template runs its OnDestroy
        /// cleanup, which undoes the input subscriptions.
        /// </summary>
        public void Destroy()
        {
            inputsDispatcher?.RemoveContext(inputsContextOwner);
            popupTemplate.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(popupTemplate.gameObject);
        }
    }
}
