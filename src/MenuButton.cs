/*
 * Menu button visuals driven by the button states its controller sends: each state sets a dim
 * tint, a horizontal slide and the sprite override. A hovered flag guards the slide so the hover
 * sound plays only on a real transition, and the exit and entry animations move the button off and
 * back on screen. Color tweens are tracked and killed when the object is destroyed.
 */
using System;
using DG.Tweening;
using MibeNo.Audio;
using MibeNo.UI.Animations;
using UnityEngine;
using UnityEngine.UI;
using MibeNo;

public class MenuButton : MonoBehaviour, IButton
{
    [SerializeField] private Image targetImage;
    [SerializeField] private Sprite selectedSprite;
    [SerializeField] private float hoverOffset = -100f;
    [SerializeField] private float hoverAnimDuration = 0.3f;
    [SerializeField] private EntryAnimation exitScreenAnim;
    [SerializeField] private EntryAnimation exitScreenSelectedAnim;
    [SerializeField] private SoundEffect hoverSound;
    [SerializeField] private SoundEffect clickSound;

    public PointerEvents PointerEvents { get; private set; }
    public Action OnClick { get; set; }

    public bool Interactable => gameObject.activeInHierarchy;

    private RectTransform targetImageRectTransform;
    private Vector2 targetImageOriginalPosition;

    private ITransitionAnimation hoverSlideAnim;
    private Tween colorTween;
    private TweenTracker tweenTracker = new TweenTracker();
    private bool pointerInside;
    private bool pointerDown;
    private bool hovered;

    private void Awake()
    {
        PointerEvents = targetImage.GetComponent<PointerEvents>();

        targetImageRectTransform = targetImage.GetComponent<RectTransform>();
        // The starting anchored position is captured once, so every slide runs between the same
        // two points.
        targetImageOriginalPosition = targetImage.GetComponent<RectTransform>().anchoredPosition;
    }

    private void OnDestroy()
    {
        tweenTracker.KillTrackedTweens();
    }

    public void SetDimmed(bool dimmed)
    {
        // Stopping the previous color tween keeps rapid state changes from leaving two tweens
        // fighting over the color.
        if (colorTween.IsActive())
        {
            colorTween.Kill();
        }

        var dimmedColor = new Color(.85f, .85f, .85f);

        colorTween = targetImage.DOColor(dimmed ? dimmedColor : Color.white, .15f);

        tweenTracker.Register(colorTween);
    }

    public void ShowState(IButton.State state)
    {
        // Hovered, Pressed and Selected slide out at full brightness; NotHovered and NotSelected
        // slide back dimmed; Regular slides back undimmed; only Selected swaps in the selected
        // sprite.
        if (state == IButton.State.Regular)
        {
            SetDimmed(false);
            SlideBack();
            targetImage.overrideSprite = null;
        }
        else if (state == IButton.State.Hovered)
        {
            SetDimmed(false);
            SlideOut();
            targetImage.overrideSprite = null;
        }
        else if (state == IButton.State.NotHovered)
        {
            SetDimmed(true);
            SlideBack();
            targetImage.overrideSprite = null;
        }
        else if (state == IButton.State.Pressed)
        {
            SetDimmed(false);
            SlideOut();
            targetImage.overrideSprite = null;
        }
        else if (state == IButton.State.Selected)
        {
            SetDimmed(false);
            SlideOut();
            targetImage.overrideSprite = selectedSprite;
        }
        else if (state == IButton.State.NotSelected)
        {
            SetDimmed(true);
            SlideBack();
            targetImage.overrideSprite = null;
        }
    }

    public void ExitScreen()
    {
        exitScreenAnim.Hide();
    }

    public void ExitScreenAsSelected()
    {
        exitScreenSelectedAnim.Hide();
    }

    public void EnterScreen()
    {
        // Both exit animations are shown, so the button comes back whichever way it left.
        exitScreenAnim.Show();
        exitScreenSelectedAnim.Show();
    }

    private void SlideOut()
    {
        // Repeated calls in the same state do nothing, so the hover sound is not replayed.
        if (hovered)
        {
            return;
        }
        hovered = true;

        PrepareHoverAnimation();
        hoverSlideAnim.Show();

        hoverSound.Play();
    }

    private void SlideBack()
    {
        if (!hovered)
        {
            return;
        }
        hovered = false;

        PrepareHoverAnimation();
        hoverSlideAnim.Revert();
    }

    public void NotifyClicked()
    {
        // Listeners run before the sound starts, and a null OnClick still plays the sound.
        OnClick?.Invoke();

        clickSound.Play();
    }

    private void PrepareHoverAnimation()
    {
        // A new slide animation is built on every call, from the original position to one shifted
        // by hoverOffset on x, which is 100 units left by default.
        hoverSlideAnim = new SlideTransitionAnimation(targetImageRectTransform, targetImageOriginalPosition, targetImageOriginalPosition + new Vector2(hoverOffset, 0), hoverAnimDuration, hoverAnimDuration, Ease.OutCubic);
    }
}
