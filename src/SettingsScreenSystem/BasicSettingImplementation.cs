using System;
using UnityEngine;

namespace SettingsScreenSystem
{
    /// <summary>
    /// The hover behaviour every settings row shares: while the row is hovered (or pressed or
    /// selected) the settings highlight sits on it, and the row's own input is enabled through the
    /// given callbacks. Entering the hover plays the highlight's hover sound once.
    /// </summary>
    public class BasicSettingImplementation
    {
        private readonly SettingsHighlightController settingsHighlightController;
        private readonly RectTransform button;
        private readonly Action onHover;
        private readonly Action onUnhover;

        private bool hovered;

        public BasicSettingImplementation(SettingsHighlightController settingsHighlightController, RectTransform button,
            Action onHover = null, Action onUnhover = null)
        {
            this.settingsHighlightController = settingsHighlightController;
            this.button = button;
            this.onHover = onHover;
            this.onUnhover = onUnhover;
        }

        public void ShowState(IButton.State state)
        {
            bool shouldBeHovered = state == IButton.State.Hovered
                || state == IButton.State.Pressed
                || state == IButton.State.Selected;

            if (shouldBeHovered == hovered)
            {
                return;
            }

            hovered = shouldBeHovered;

            if (hovered)
            {
                if (settingsHighlightController != null)
                {
                    settingsHighlightController.SetTarget(button);

                    if (settingsHighlightController.HoverSound != null)
                    {
                        settingsHighlightController.HoverSound.Play();
                    }
                }

                onHover?.Invoke();
            }
            else
            {
                if (settingsHighlightController != null)
                {
                    settingsHighlightController.RemoveTarget(button);
                }

                onUnhover?.Invoke();
            }
        }
    }
}
