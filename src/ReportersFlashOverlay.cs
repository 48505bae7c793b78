using DG.Tweening;
using MibeNo.Audio;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A burst of press camera flashes over the screen: the overlay image lights up fully a few times
/// at random moments within the burst and fades out after each flash.
/// </summary>
public class ReportersFlashOverlay : MonoBehaviour
{
    [SerializeField] private Image flashImage;
    [SerializeField] private int flashesCount = 5;
    [SerializeField] private float burstDuration = 1.2f;
    [SerializeField] private float flashFadeDuration = 0.15f;
    [SerializeField] private SoundEffect flashSound;

    private readonly TweenTracker tweenTracker = new TweenTracker();

    private void Awake()
    {
        flashImage.color = flashImage.color.WithA(0f);
    }

    private void OnDestroy()
    {
        tweenTracker.KillTrackedTweens();
    }

    /// <summary>
    /// A new burst replaces one still running.
    /// </summary>
    public void Show()
    {
        tweenTracker.KillTrackedTweens();

        // Sorted random moments, the first one at once, so the burst always starts with a flash.
        float[] flashTimes = new float[flashesCount];
        for (int i = 1; i < flashesCount; i++)
        {
            flashTimes[i] = Random.Range(0f, burstDuration);
        }
        System.Array.Sort(flashTimes);

        Sequence sequence = DOTween.Sequence();
        float previousTime = 0f;
        foreach (float flashTime in flashTimes)
        {
            sequence.AppendInterval(flashTime - previousTime);
            sequence.AppendCallback(Flash);
            previousTime = flashTime;
        }

        tweenTracker.Register(sequence);
    }

    private void Flash()
    {
        flashImage.DOKill();
        flashImage.color = flashImage.color.WithA(1f);
        tweenTracker.Register(flashImage.DOFade(0f, flashFadeDuration).SetEase(Ease.OutCubic));

        if (flashSound != null)
        {
            flashSound.Play();
        }
    }
}
