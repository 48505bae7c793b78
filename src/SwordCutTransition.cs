using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full-screen sword cut: the screen is covered by two halves at once, a slash is drawn across
/// the seam, and the halves then part to reveal what is behind. Runs on unscaled time, so a
/// paused game does not stop it.
/// </summary>
public class SwordCutTransition : Singleton<SwordCutTransition>
{
    [SerializeField] private RectTransform upperHalf;
    [SerializeField] private RectTransform lowerHalf;
    [SerializeField] private Image slash;

    [Tooltip("Distance each half travels while parting; the lower half moves the opposite way.")]
    [SerializeField] private Vector2 separationOffset = new Vector2(-300f, 1200f);
    [SerializeField] private float slashDuration = 0.1f;
    [SerializeField] private float separationDuration = 0.45f;
    [SerializeField] private Ease separationEase = Ease.InQuad;

    private Vector2 upperHalfCoveredPosition;
    private Vector2 lowerHalfCoveredPosition;
    private Tween currentSequence;

    protected override void OnAwake()
    {
        base.OnAwake();

        // The halves are laid out covering the screen; that layout is the closed position.
        upperHalfCoveredPosition = upperHalf.anchoredPosition;
        lowerHalfCoveredPosition = lowerHalf.anchoredPosition;

        SetSlashProgress(0f);
        SetSeparation(1f);
    }

    private void OnDestroy()
    {
        if (currentSequence.IsActive())
        {
            currentSequence.Kill();
        }
    }

    /// <summary>
    /// Covers the screen at once, waits delay seconds, draws the slash, calls onCut while the
    /// screen is still covered, then parts the halves. A new call replaces a running one, whose
    /// onCut then never runs.
    /// </summary>
    public void Perform(float delay = 0f, Action onCut = null)
    {
        if (currentSequence.IsActive())
        {
            currentSequence.Kill();
        }

        SetSlashProgress(0f);
        SetSeparation(0f);

        Sequence sequence = DOTween.Sequence();
        if (delay > 0f)
        {
            sequence.AppendInterval(delay);
        }
        sequence.Append(DoProgress(slashDuration, Ease.Linear, SetSlashProgress));
        sequence.AppendCallback(() => onCut?.Invoke());
        sequence.Append(DoProgress(separationDuration, separationEase, SetSeparation));
        sequence.AppendCallback(() => SetSlashProgress(0f));
        sequence.SetUpdate(true);
        sequence.Play();

        currentSequence = sequence;
    }

    private Tween DoProgress(float duration, Ease ease, Action<float> apply)
    {
        float progress = 0f;
        return DOTween.To(() => progress, newValue => progress = newValue, 1f, duration)
            .SetEase(ease)
            .OnUpdate(() => apply(progress));
    }

    /// <summary>
    /// 0 shows no slash, 1 a slash drawn across the whole seam.
    /// </summary>
    private void SetSlashProgress(float progress)
    {
        slash.fillAmount = progress;
        slash.enabled = progress > 0f;
    }

    /// <summary>
    /// 0 keeps the screen covered; 1 moves both halves fully out of view and hides them.
    /// </summary>
    private void SetSeparation(float separation)
    {
        upperHalf.anchoredPosition = upperHalfCoveredPosition + separationOffset * separation;
        lowerHalf.anchoredPosition = lowerHalfCoveredPosition - separationOffset * separation;

        bool visible = separation < 1f;
        upperHalf.gameObject.SetActive(visible);
        lowerHalf.gameObject.SetActive(visible);
    }
}
