/*
 * Drives one difficulty option's visuals. ShowState maps six button states onto three looks
 * (regular, hovered, selected); each look swaps background objects and tweens the scale through
 * one animation context. While the item is locked, every look is ignored, the overlay is on and
 * Interactable is false. The hovered flag stops the hover sound from replaying when Hovered and
 * Pressed arrive back to back.
 */
using DG.Tweening;
using MibeNo.UI.Animations;
using MibeNo;
using UnityEngine;
using MibeNo.Audio;

public class DifficultyLevelItem : MonoBehaviour, IButton
{
    [SerializeField] private GameObject lockedOverlay;

    [SerializeField] private GameObject hoveredBackground;
    [SerializeField] private GameObject selectedBackground;

    [SerializeField] private SoundEffect hoverSound;
    [SerializeField] private SoundEffect selectSound;

    private ScaleTargetStateAnimation regularScaleAnimationState;
    private ScaleTargetStateAnimation hoverScaleAnimationState;
    private CanvasGroupInteractionState canvasGroupInteractionState;

    private bool locked;
    private bool hovered;

    /// <summary>
    /// Requires the item to be unlocked and the canvas-group state to report it interactable.
    /// </summary>
    public bool Interactable => !locked && canvasGroupInteractionState.CanvasGroupInteractable;

    public PointerEvents PointerEvents { get; private set; }

    private readonly TargetStateAnimationsContext animationsContext = new TargetStateAnimationsContext();

    private void Awake()
    {
        canvasGroupInteractionState = gameObject.AddComponent<CanvasGroupInteractionState>();
        PointerEvents = gameObject.AddComponent<PointerEvents>();

        lockedOverlay.gameObject.SetActive(false);

        // Both states tween the item's own transform over 0.15 seconds: hover scales it to 1.1
        // (10% larger) and regular returns it to 1.
        regularScaleAnimationState = new ScaleTargetStateAnimation(transform, Vector3.one, 0.15f,
            Ease.OutCubic);
        hoverScaleAnimationState = new ScaleTargetStateAnimation(transform, Vector3.one * 1.1f, 0.15f,
            Ease.OutCubic);
    }

    public void NotifyClicked()
    {
        selectSound.Play();
    }

    /// <summary>
    /// Locking shows the overlay but does not reset the current look; the backgrounds and scale
    /// stay as they were until the item is unlocked and receives a new state.
    /// </summary>
    public void SetLockState(bool locked)
    {
        this.locked = locked;
        lockedOverlay.gameObject.SetActive(locked);
    }

    private void ShowRegular()
    {
        if (locked)
        {
            return;
        }
        // Clearing hovered lets the next hover play its sound again.
        hovered = false;
        animationsContext.GoToState(regularScaleAnimationState);
        hoveredBackground.SetActive(false);
        selectedBackground.SetActive(false);
    }

    private void ShowHovered()
    {
        // Repeated Hovered or Pressed calls return here, so the sound and the tween run once each
        // time the item enters hover.
        if (locked || hovered)
        {
            return;
        }
        hovered = true;
        hoverSound.Play();
        animationsContext.GoToState(hoverScaleAnimationState);
        hoveredBackground.SetActive(true);
        selectedBackground.SetActive(false);
    }

    private void ShowSelected()
    {
        if (locked)
        {
            return;
        }
        hovered = false;
        animationsContext.GoToState(regularScaleAnimationState);
        hoveredBackground.SetActive(false);
        selectedBackground.SetActive(true);
    }

    public void ShowState(IButton.State state)
    {
        switch (state)
        {
            case IButton.State.Regular:
                ShowRegular();
                break;
            case IButton.State.Hovered:
                ShowHovered();
                break;
            // NotHovered, NotSelected and Regular all fall back to the regular look, which also
            // turns off the selected background.
            case IButton.State.NotHovered:
                ShowRegular();
                break;
            // Pressed reuses the hover look, so it changes nothing if the item is already hovered.
            case IButton.State.Pressed:
                ShowHovered();
                break;
            case IButton.State.Selected:
                ShowSelected();
                break;
            case IButton.State.NotSelected:
                ShowRegular();
                break;
            default:
                break;
        }
    }
}
