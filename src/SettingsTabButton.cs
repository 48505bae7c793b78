using MibeNo;
using MibeNo.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tab of the settings screen: it names the settings page it opens and shows the regular, hovered
/// and selected looks. Clicks and hovers come from the settings screen through the tab buttons
/// controller.
/// </summary>
public class SettingsTabButton : MonoBehaviour, IButton
{
    [SerializeField] private SettingsContent content;
    [SerializeField] private PointerEvents pointerEvents;
    [SerializeField] private Image background;
    [SerializeField] private Sprite hoveredSprite;
    [SerializeField] private Sprite selectedSprite;
    [SerializeField] private TextMeshProUGUI label;
    [SerializeField] private Color regularTextColor = Color.white;
    [SerializeField] private Color hoveredTextColor = Color.white;
    [SerializeField] private Color selectedTextColor = Color.white;
    [SerializeField] private SoundEffect hoverSound;
    [SerializeField] private SoundEffect clickSound;

    private IButton.State? currentState;

    /// <summary>
    /// The settings page this tab opens.
    /// </summary>
    public SettingsContent Content => content;

    public bool Interactable => gameObject.activeInHierarchy;
    public PointerEvents PointerEvents => pointerEvents;

    public void NotifyClicked()
    {
        if (clickSound != null)
        {
            clickSound.Play();
        }
    }

    /// <summary>
    /// Pressed looks like Hovered, and NotHovered and NotSelected like Regular. The hover sound
    /// plays only when the tab starts being hovered.
    /// </summary>
    public void ShowState(IButton.State state)
    {
        IButton.State? previousState = currentState;
        currentState = state;

        switch (state)
        {
            case IButton.State.Hovered:
            case IButton.State.Pressed:
                background.overrideSprite = hoveredSprite;
                label.color = hoveredTextColor;
                if (hoverSound != null && previousState != IButton.State.Hovered && previousState != IButton.State.Pressed)
                {
                    hoverSound.Play();
                }
                break;
            case IButton.State.Selected:
                background.overrideSprite = selectedSprite;
                label.color = selectedTextColor;
                break;
            default:
                background.overrideSprite = null;
                label.color = regularTextColor;
                break;
        }
    }
}
