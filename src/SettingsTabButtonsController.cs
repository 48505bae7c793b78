/*
 * Tracks which child tab button is selected and repaints every tab as Selected, Hovered or
 * NotSelected. Buttons are gathered in Awake, so SelectButton and UpdateState rely on it having
 * run first.
 */
using System;
using System.Linq;
using UnityEngine;
using Utility;

public class SettingsTabButtonsController : MonoBehaviour, IButtonsController<SettingsTabButton>
{
    private SettingsTabButton[] buttons;
    private SettingsTabButton selectedButton;

    public event Action<SettingsTabButton> OnButtonSelected;

    public SettingsTabButton[] Buttons => buttons;
    public SettingsTabButton SelectedButton => selectedButton;

    private void Awake()
    {
        buttons = GetComponentsInChildren<SettingsTabButton>();
    }

    public void SelectButton(SettingsTabButton targetButton)
    {
        selectedButton = targetButton;

        // Repaints before the click notification and event, so listeners already see the new
        // state.
        UpdateState(targetButton, pressed: true);

        targetButton.NotifyClicked();
        OnButtonSelected?.Invoke(selectedButton);
    }

    public void UpdateState(SettingsTabButton hoveredButton, bool pressed)
    {
        // Until a first selection exists nothing is repainted, so hovering early changes no
        // visuals.
        if (selectedButton == null)
            return;

        // A null hover (pointer left the tabs) or hovering the selected tab shows no hover
        // highlight.
        if (hoveredButton == null || hoveredButton == selectedButton)
        {
            selectedButton.ShowState(IButton.State.Selected);

            foreach (var b in buttons.Except(selectedButton))
                b.ShowState(IButton.State.NotSelected);
        }
        else
        {
            selectedButton.ShowState(IButton.State.Selected);
            hoveredButton.ShowState(IButton.State.Hovered);

            foreach (var b in buttons.Except(new[] { selectedButton, hoveredButton }))
                b.ShowState(IButton.State.NotSelected);
        }
    }
}
