using System;
using System.Collections.Generic;
using System.Linq;
using InputActionsSystem;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Keyboard, gamepad and pointer navigation over a group of buttons. The directions move along the
/// navigation axis through the buttons in order, skipping those that are not interactable; the
/// other axis only follows cross transitions added for single buttons. Select clicks the hovered
/// button. With selectOnNavigation, moving selects the button through the controller instead of
/// hovering it, and Select is left to the screen.
/// </summary>
public abstract class ButtonsNavigation<T> : MonoBehaviour where T : class, IButton
{
    [SerializeField] private NavigationAxis axis = NavigationAxis.Vertical;
    [SerializeField] private bool loop;
    [SerializeField] private bool selectOnNavigation;

    private IButtonsController<T> buttonsController;
    private bool controllerSearched;

    private readonly List<T> buttons = new List<T>();
    private bool buttonsFound;

    private readonly Dictionary<T, PointerHandlers> hookedPointerEvents = new Dictionary<T, PointerHandlers>();
    private readonly HashSet<T> mouseNavigationDisabled = new HashSet<T>();

    private readonly Dictionary<T, T> customNextTransitions = new Dictionary<T, T>();
    private readonly Dictionary<T, T> customPreviousTransitions = new Dictionary<T, T>();
    private readonly Dictionary<T, T> crossTransitions = new Dictionary<T, T>();
    private readonly Dictionary<T, T> counterCrossTransitions = new Dictionary<T, T>();

    private InputsDispatcher inputsDispatcher;
    private object inputsContextOwner;

    private T hoveredButton;
    private bool pressed;
    private bool selectPressed;
    private bool pauseChanged;

    private bool navigationEnabled = true;
    private bool paused;

    public IReadOnlyList<T> Buttons
    {
        get
        {
            EnsureButtonsFound();
            return buttons;
        }
    }

    /// <summary>
    /// Input is taken only while enabled, not paused and active in the hierarchy.
    /// </summary>
    private bool InputAllowed => navigationEnabled && !paused && isActiveAndEnabled;

    private IButtonsController<T> ButtonsController
    {
        get
        {
            if (!controllerSearched)
            {
                controllerSearched = true;
                buttonsController = GetComponent<IButtonsController<T>>()
                    ?? GetComponentInParent<IButtonsController<T>>(true)
                    ?? GetComponentInChildren<IButtonsController<T>>(true);
            }

            return buttonsController;
        }
    }

    private void Start()
    {
        EnsureButtonsFound();

        if (navigationEnabled)
        {
            HookPointerEvents();
        }
    }

    /// <summary>
    /// A Select is acted on once every handler of its press has run, and not at all when the
    /// press paused or resumed the navigation (a drop-down list it opened or closed takes it).
    /// </summary>
    private void Update()
    {
        if (selectPressed && !pauseChanged && InputAllowed && hoveredButton != null)
        {
            Click(hoveredButton);
        }
    }

    private void LateUpdate()
    {
        selectPressed = false;
        pauseChanged = false;
    }

    private void OnDestroy()
    {
        UnsubscribeInputs();
        UnhookPointerEvents();
    }

    /// <summary>
    /// Subscribes the directions (and Select, unless moving selects) in the owner's context of the
    /// dispatcher, replacing an earlier subscription. With refresh, the buttons are collected again.
    /// </summary>
    public void InitInputs(InputsDispatcher inputsDispatcher, object inputsContextOwner, bool withRefresh = false)
    {
        UnsubscribeInputs();

        this.inputsDispatcher = inputsDispatcher;
        this.inputsContextOwner = inputsContextOwner;

        InputActionsHandler actions = Singleton<InputManager>.GetInstance().ActionsHandler;
        inputsDispatcher.SubscribeToInputPerformed(inputsContextOwner, actions.UI_Up, Up_Performed);
        inputsDispatcher.SubscribeToInputPerformed(inputsContextOwner, actions.UI_Down, Down_Performed);
        inputsDispatcher.SubscribeToInputPerformed(inputsContextOwner, actions.UI_Left, Left_Performed);
        inputsDispatcher.SubscribeToInputPerformed(inputsContextOwner, actions.UI_Right, Right_Performed);

        if (!selectOnNavigation)
        {
            inputsDispatcher.SubscribeToInputPerformed(inputsContextOwner, actions.UI_Select, Select_Performed);
        }

        if (withRefresh)
        {
            FindButtons();
            ShowStates();
        }
    }

    /// <summary>
    /// Takes the controller's buttons when there is a controller, otherwise every button among the
    /// children, inactive ones included (they are skipped while not interactable). A button that is
    /// part of another (on the same object or below it) is left to the outer one.
    /// </summary>
    public void FindButtons()
    {
        UnhookPointerEvents();

        buttons.Clear();
        if (ButtonsController != null)
        {
            buttons.AddRange(ButtonsController.Buttons);
        }
        else
        {
            var buttonObjects = new List<Transform>();
            foreach (T candidate in GetComponentsInChildren<T>(true))
            {
                if (candidate is Component component)
                {
                    if (buttonObjects.Any(x => component.transform == x || component.transform.IsChildOf(x)))
                    {
                        continue;
                    }

                    buttonObjects.Add(component.transform);
                }

                buttons.Add(candidate);
            }
        }
        buttonsFound = true;

        if (hoveredButton != null && !buttons.Contains(hoveredButton))
        {
            hoveredButton = null;
            pressed = false;
        }

        if (navigationEnabled)
        {
            HookPointerEvents();
        }
    }

    public void Enable()
    {
        navigationEnabled = true;
        paused = false;

        EnsureButtonsFound();
        HookPointerEvents();
    }

    /// <summary>
    /// Stops all input and pointer handling and drops the hover.
    /// </summary>
    public void Disable()
    {
        navigationEnabled = false;

        UnhookPointerEvents();

        if (hoveredButton != null || pressed)
        {
            // ShowStates leaves out hidden buttons, but a hovered one has been set up and must
            // drop the hover (a hidden settings row would keep its input).
            if (hoveredButton != null && !IsInActiveHierarchy(hoveredButton))
            {
                hoveredButton.ShowState(IButton.State.Regular);
            }
            hoveredButton = null;
            pressed = false;
            ShowStates();
        }
    }

    /// <summary>
    /// Ignores input for a while, keeping the hover and the shown states.
    /// </summary>
    public void Pause()
    {
        paused = true;
        pressed = false;
        pauseChanged = true;
    }

    public void Unpause()
    {
        paused = false;
        pauseChanged = true;

        if (navigationEnabled)
        {
            HookPointerEvents();
        }
    }

    /// <summary>
    /// Collects the buttons again and starts with nothing hovered.
    /// </summary>
    public void Restart()
    {
        FindButtons();

        hoveredButton = null;
        pressed = false;
        ShowStates();
    }

    public void HoverButton(T button)
    {
        hoveredButton = button;
        pressed = false;
        ShowStates();
    }

    /// <summary>
    /// Moves the navigation onto the button and selects it through the controller, which clicks
    /// it. Without a controller the button is only hovered. Null clears both.
    /// </summary>
    public void SelectButton(T button)
    {
        hoveredButton = button;
        pressed = false;

        if (ButtonsController != null)
        {
            ButtonsController.SelectButton(button);
        }
        else
        {
            ShowStates();
        }
    }

    /// <summary>
    /// After buttons were shown, hidden or disabled: a hovered button that can no longer be used
    /// passes the hover on to the next usable one (on gamepad) or drops it (otherwise).
    /// </summary>
    public void MakeSureHoveredButtonValid()
    {
        EnsureButtonsFound();

        if (navigationEnabled)
        {
            HookPointerEvents();
        }

        if (hoveredButton == null || (buttons.Contains(hoveredButton) && hoveredButton.Interactable))
        {
            return;
        }

        T replacement = null;
        if (Singleton<InputManager>.GetInstance().IsUsingGamepad())
        {
            replacement = buttons.Contains(hoveredButton)
                ? FindInOrder(hoveredButton, 1) ?? FindInOrder(hoveredButton, -1)
                : FirstInteractable();
        }

        HoverButton(replacement);
    }

    /// <summary>
    /// Pointer events of the button are left to the button itself.
    /// </summary>
    public void DisableMouseNavigationFor(T button)
    {
        mouseNavigationDisabled.Add(button);

        if (hookedPointerEvents.TryGetValue(button, out PointerHandlers handlers))
        {
            handlers.Unhook();
            hookedPointerEvents.Remove(button);
        }
    }

    /// <summary>
    /// Going forward along the axis from one button leads to the other, instead of the next button
    /// in order.
    /// </summary>
    public void AddCustomNextTransition(T from, T to)
    {
        customNextTransitions[from] = to;
    }

    public void AddCustomPreviousTransition(T from, T to)
    {
        customPreviousTransitions[from] = to;
    }

    /// <summary>
    /// Going forward across the axis (right on a vertical list, down on a horizontal one) from one
    /// button leads to the other.
    /// </summary>
    public void AddCrossTransition(T from, T to)
    {
        crossTransitions[from] = to;
    }

    /// <summary>
    /// Going backward across the axis (left on a vertical list, up on a horizontal one).
    /// </summary>
    public void AddCounterCrossTransition(T from, T to)
    {
        counterCrossTransitions[from] = to;
    }

    private void Up_Performed(ButtonInputContext ctx)
    {
        Navigate(axis == NavigationAxis.Vertical ? Step.Previous : Step.CounterCross);
    }

    private void Down_Performed(ButtonInputContext ctx)
    {
        Navigate(axis == NavigationAxis.Vertical ? Step.Next : Step.Cross);
    }

    private void Left_Performed(ButtonInputContext ctx)
    {
        Navigate(axis == NavigationAxis.Vertical ? Step.CounterCross : Step.Previous);
    }

    private void Right_Performed(ButtonInputContext ctx)
    {
        Navigate(axis == NavigationAxis.Vertical ? Step.Cross : Step.Next);
    }

    private void Select_Performed(ButtonInputContext ctx)
    {
        selectPressed = InputAllowed;
    }

    private void Navigate(Step step)
    {
        if (!InputAllowed)
        {
            return;
        }

        EnsureButtonsFound();

        T current = selectOnNavigation && ButtonsController?.SelectedButton != null
            ? ButtonsController.SelectedButton
            : hoveredButton;

        T target;
        if (current == null || !buttons.Contains(current))
        {
            // Nothing to move from yet: the first move lands on the first usable button.
            target = FirstInteractable();
        }
        else
        {
            target = FindTarget(current, step);
        }

        if (target == null || Equals(target, current))
        {
            return;
        }

        if (selectOnNavigation)
        {
            SelectButton(target);
        }
        else
        {
            HoverButton(target);
        }
    }

    private T FindTarget(T current, Step step)
    {
        Dictionary<T, T> transitions = step switch
        {
            Step.Next => customNextTransitions,
            Step.Previous => customPreviousTransitions,
            Step.Cross => crossTransitions,
            _ => counterCrossTransitions
        };

        if (transitions.TryGetValue(current, out T custom) && custom != null)
        {
            if (custom.Interactable)
            {
                return custom;
            }

            // A custom target that can't be used passes the move on along the axis from itself.
            if (step == Step.Next || step == Step.Previous)
            {
                return buttons.Contains(custom) ? FindInOrder(custom, step == Step.Next ? 1 : -1) : null;
            }

            return null;
        }

        return step switch
        {
            Step.Next => FindInOrder(current, 1),
            Step.Previous => FindInOrder(current, -1),
            _ => null
        };
    }

    /// <summary>
    /// The nearest interactable button in the given direction, wrapping around when looping.
    /// </summary>
    private T FindInOrder(T from, int direction)
    {
        int startIndex = buttons.IndexOf(from);
        int count = buttons.Count;

        for (int offset = 1; offset < count; offset++)
        {
            int index = startIndex + offset * direction;
            if (loop)
            {
                index = ((index % count) + count) % count;
            }
            else if (index < 0 || index >= count)
            {
                return null;
            }

            T candidate = buttons[index];
            if (candidate != null && candidate.Interactable)
            {
                return candidate;
            }
        }

        return null;
    }

    private T FirstInteractable()
    {
        return buttons.FirstOrDefault(x => x != null && x.Interactable);
    }

    private void Click(T button)
    {
        if (!button.Interactable)
        {
            return;
        }

        hoveredButton = button;
        pressed = false;

        if (ButtonsController != null)
        {
            ButtonsController.SelectButton(button);
        }
        else
        {
            button.NotifyClicked();
            ShowStates();
        }
    }

    private void ShowStates()
    {
        if (ButtonsController != null)
        {
            ButtonsController.UpdateState(hoveredButton, pressed);
            return;
        }

        EnsureButtonsFound();

        foreach (T button in buttons)
        {
            // A button that has never been active isn't set up yet and can't show a state.
            if (!IsInActiveHierarchy(button))
            {
                continue;
            }

            if (hoveredButton == null)
                button.ShowState(IButton.State.Regular);
            else if (Equals(button, hoveredButton))
                button.ShowState(pressed ? IButton.State.Pressed : IButton.State.Hovered);
            else
                button.ShowState(IButton.State.NotHovered);
        }
    }

    private void EnsureButtonsFound()
    {
        if (!buttonsFound)
        {
            FindButtons();
        }
    }

    private void UnsubscribeInputs()
    {
        if (inputsDispatcher == null)
        {
            return;
        }

        InputActionsHandler actions = Singleton<InputManager>.GetInstance()?.ActionsHandler;
        if (actions != null)
        {
            inputsDispatcher.UnsubscribeFromInputPerformed(inputsContextOwner, actions.UI_Up, Up_Performed);
            inputsDispatcher.UnsubscribeFromInputPerformed(inputsContextOwner, actions.UI_Down, Down_Performed);
            inputsDispatcher.UnsubscribeFromInputPerformed(inputsContextOwner, actions.UI_Left, Left_Performed);
            inputsDispatcher.UnsubscribeFromInputPerformed(inputsContextOwner, actions.UI_Right, Right_Performed);
            inputsDispatcher.UnsubscribeFromInputPerformed(inputsContextOwner, actions.UI_Select, Select_Performed);
        }

        inputsDispatcher = null;
        inputsContextOwner = null;
    }

    /// <summary>
    /// Takes the pointer over from each button's own navigation, except where it was left to the
    /// button.
    /// </summary>
    private void HookPointerEvents()
    {
        foreach (T button in buttons)
        {
            // Buttons not active yet are taken over when the navigation is enabled, restarted or
            // checked again after they appear.
            if (!IsInActiveHierarchy(button) || button.PointerEvents == null || mouseNavigationDisabled.Contains(button)
                || hookedPointerEvents.ContainsKey(button))
            {
                continue;
            }

            button.NotifyExternalNaviagtionTakeOver();

            var handlers = new PointerHandlers(this, button);
            handlers.Hook();
            hookedPointerEvents.Add(button, handlers);
        }
    }

    private void UnhookPointerEvents()
    {
        foreach (PointerHandlers handlers in hookedPointerEvents.Values)
        {
            handlers.Unhook();
        }

        hookedPointerEvents.Clear();
    }

    private void OnPointerEnter(T button)
    {
        if (!InputAllowed || !button.Interactable)
        {
            return;
        }

        hoveredButton = button;
        pressed = button.PointerEvents.PointerDown;
        ShowStates();
    }

    private void OnPointerExit(T button)
    {
        if (!InputAllowed || !Equals(hoveredButton, button))
        {
            return;
        }

        hoveredButton = null;
        pressed = false;
        ShowStates();
    }

    private void OnPointerDown(T button, PointerEventData eventData)
    {
        if (!InputAllowed || !IsLeftButton(eventData) || !button.Interactable || !button.PointerEvents.PointerInside)
        {
            return;
        }

        hoveredButton = button;
        pressed = true;
        ShowStates();
    }

    private void OnPointerUp(T button, PointerEventData eventData)
    {
        if (!InputAllowed || !IsLeftButton(eventData))
        {
            return;
        }

        bool wasPressed = pressed && Equals(hoveredButton, button);
        pressed = false;

        if (wasPressed && button.Interactable && button.PointerEvents.PointerInside)
        {
            Click(button);
        }
        else
        {
            ShowStates();
        }
    }

    private static bool IsInActiveHierarchy(T button)
    {
        return button is Component component && component != null && component.gameObject.activeInHierarchy;
    }

    private static bool IsLeftButton(PointerEventData eventData)
    {
        return eventData == null || eventData.button == PointerEventData.InputButton.Left;
    }

    private enum Step
    {
        Next,
        Previous,
        Cross,
        CounterCross
    }

    /// <summary>
    /// The handlers added to one button's pointer events, kept so they can be removed again.
    /// </summary>
    private class PointerHandlers
    {
        private readonly MibeNo.PointerEvents pointerEvents;
        private readonly Action<PointerEventData> onEnter;
        private readonly Action<PointerEventData> onExit;
        private readonly Action<PointerEventData> onDown;
        private readonly Action<PointerEventData> onUp;

        public PointerHandlers(ButtonsNavigation<T> navigation, T button)
        {
            pointerEvents = button.PointerEvents;
            onEnter = _ => navigation.OnPointerEnter(button);
            onExit = _ => navigation.OnPointerExit(button);
            onDown = eventData => navigation.OnPointerDown(button, eventData);
            onUp = eventData => navigation.OnPointerUp(button, eventData);
        }

        public void Hook()
        {
            pointerEvents.OnEnter += onEnter;
            pointerEvents.OnExit += onExit;
            pointerEvents.OnDown += onDown;
            pointerEvents.OnUp += onUp;
        }

        public void Unhook()
        {
            if (pointerEvents == null)
            {
                return;
            }

            pointerEvents.OnEnter -= onEnter;
            pointerEvents.OnExit -= onExit;
            pointerEvents.OnDown -= onDown;
            pointerEvents.OnUp -= onUp;
        }
    }
}
