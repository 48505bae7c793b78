using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps the selected button of a group and draws every button's state from the selection and the
/// hovered button. Selecting a button clicks it; subclasses react to a selection and to a restart.
/// </summary>
public abstract class BaseButtonsController<T> : MonoBehaviour, IButtonsController<T> where T : class, IButton
{
    private T[] buttons;
    private T selectedButton;
    private T hoveredButton;

    /// <summary>
    /// Raised when the selected button changes, including when the selection is cleared.
    /// </summary>
    public event Action OnSelectedButtonChanged;

    /// <summary>
    /// Found among the active children the first time they are needed, unless SetButtons gave
    /// them first.
    /// </summary>
    public T[] Buttons
    {
        get
        {
            if (buttons == null)
            {
                FindButtons();
            }

            return buttons;
        }
    }

    public T SelectedButton => selectedButton;

    protected virtual void Awake()
    {
        if (buttons == null)
        {
            FindButtons();
        }
    }

    /// <summary>
    /// Collects the buttons among the active children, in hierarchy order. A button that is part of
    /// another (on the same object or below it) is left to the outer one. A selection that is no
    /// longer among them is dropped.
    /// </summary>
    public void FindButtons()
    {
        buttons = OutermostButtons(GetComponentsInChildren<T>());
        DropSelectionOutsideButtons();
    }

    /// <summary>
    /// Uses the given buttons, in the given order, instead of the children.
    /// </summary>
    public void SetButtons(T[] buttons)
    {
        this.buttons = buttons.ToArray();
        DropSelectionOutsideButtons();
    }

    /// <summary>
    /// Selects and clicks the button; null clears the selection without clicking anything. The
    /// states are drawn and the change is reported before the click, so the click's handler sees
    /// the new selection.
    /// </summary>
    public void SelectButton(T targetButton)
    {
        bool changed = !Equals(selectedButton, targetButton);
        selectedButton = targetButton;

        UpdateState(targetButton ?? hoveredButton, false);

        if (targetButton != null)
        {
            PerformOnButtonSelected(targetButton);
        }

        if (changed)
        {
            OnSelectedButtonChanged?.Invoke();
        }

        targetButton?.NotifyClicked();
    }

    /// <summary>
    /// With a selection, the selected button shows Selected, the hovered one Hovered (or Pressed)
    /// and the rest NotSelected. Without one, the hovered button shows Hovered (or Pressed) and the
    /// rest NotHovered, or all show Regular when nothing is hovered.
    /// </summary>
    public void UpdateState(T hoveredButton, bool pressed)
    {
        this.hoveredButton = hoveredButton;

        foreach (T button in Buttons)
        {
            // A button that has never been active isn't set up yet and can't show a state.
            if (!(button is Component component) || component == null || !component.gameObject.activeInHierarchy)
            {
                continue;
            }

            IButton.State state;
            if (selectedButton != null)
            {
                if (Equals(button, selectedButton))
                    state = IButton.State.Selected;
                else if (Equals(button, hoveredButton))
                    state = pressed ? IButton.State.Pressed : IButton.State.Hovered;
                else
                    state = IButton.State.NotSelected;
            }
            else if (hoveredButton == null)
            {
                state = IButton.State.Regular;
            }
            else if (Equals(button, hoveredButton))
            {
                state = pressed ? IButton.State.Pressed : IButton.State.Hovered;
            }
            else
            {
                state = IButton.State.NotHovered;
            }

            button.ShowState(state);
        }
    }

    public void ClearSelectedButton()
    {
        bool changed = selectedButton != null;
        selectedButton = null;

        UpdateState(hoveredButton, false);

        if (changed)
        {
            OnSelectedButtonChanged?.Invoke();
        }
    }

    /// <summary>
    /// Forgets the selection and the hover and shows every button as Regular, then lets the
    /// subclass prepare its buttons again. The buttons themselves are kept.
    /// </summary>
    public void Restart()
    {
        bool changed = selectedButton != null;
        selectedButton = null;
        hoveredButton = null;

        UpdateState(null, false);
        OnRestart();

        if (changed)
        {
            OnSelectedButtonChanged?.Invoke();
        }
    }

    protected virtual void PerformOnButtonSelected(T targetButton)
    {
    }

    protected virtual void OnRestart()
    {
    }

    private static T[] OutermostButtons(T[] candidates)
    {
        var outermost = new System.Collections.Generic.List<T>();
        var buttonObjects = new System.Collections.Generic.List<Transform>();

        foreach (T candidate in candidates)
        {
            if (!(candidate is Component component))
            {
                outermost.Add(candidate);
                continue;
            }

            if (buttonObjects.Any(x => component.transform == x || component.transform.IsChildOf(x)))
            {
                continue;
            }

            outermost.Add(candidate);
            buttonObjects.Add(component.transform);
        }

        return outermost.ToArray();
    }

    private void DropSelectionOutsideButtons()
    {
        if (selectedButton != null && !buttons.Contains(selectedButton))
        {
            selectedButton = null;
            OnSelectedButtonChanged?.Invoke();
        }

        if (hoveredButton != null && !buttons.Contains(hoveredButton))
        {
            hoveredButton = null;
        }
    }
}
