/*
 * Shows an image that fills linearly from empty to full over the given duration and hides itself
 * on completion; tweens are tracked so they are killed when this object is destroyed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ClashDurationIndicator : MonoBehaviour
{
    [SerializeField]
    private Image image;

    private TweenTracker tweenTracker = new();

    private void Awake()
    {
        image.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        tweenTracker.KillTrackedTweens(false);
    }

    public void Show(float duration)
    {
        image.gameObject.SetActive(true);

        // Reset to empty so each call starts its fill from zero.
        image.fillAmount = 0f;
        var tweener = image.DOFillAmount(1f, duration)
            .SetEase(Ease.Linear)
            .OnComplete(() => image.gameObject.SetActive(false));

        tweenTracker.Register(tweener);
    }
}
