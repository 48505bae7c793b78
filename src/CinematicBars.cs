/*
 * Slides the top and bottom cinematic bars in with Show and back out with Hide.
 */
using MibeNo.UI.Animations;
using UnityEngine;
using UnityEngine.UI;

public class CinematicBars : MonoBehaviour
{
    [SerializeField]
    private Image topBar;
    [SerializeField]
    private Image bottomBar;

    private ITransitionAnimation topBarAnimation;
    private ITransitionAnimation bottomBarAnimation;

    private void OnDestroy()
    {
        topBarAnimation?.Stop();
        bottomBarAnimation?.Stop();
    }

    public void Show()
    {
        // Any running bar animations are stopped before new ones start, so repeated Show calls
        // don't overlap.
        topBarAnimation?.Stop();
        bottomBarAnimation?.Stop();
        // Each bar animates its rect with a (0, 150) size value over 0.5 seconds using OutSine
        // easing.
        topBarAnimation = new RectDeltaSizeAnimation(topBar.rectTransform, new Vector2(0, 150), 0.5f, DG.Tweening.Ease.OutSine);
        bottomBarAnimation = new RectDeltaSizeAnimation(bottomBar.rectTransform, new Vector2(0, 150), 0.5f, DG.Tweening.Ease.OutSine);
        topBarAnimation.Show();
        bottomBarAnimation.Show();
    }

    public void Hide()
    {
        // Before the first Show, these fields are null and Hide does nothing.
        topBarAnimation?.Revert();
        bottomBarAnimation?.Revert();
    }
}
