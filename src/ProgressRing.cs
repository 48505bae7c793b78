/*
 * Shows a ring image that shrinks toward its template's scale as the attack time nears, updated
 * from the shared precise time before each render. Show must run first because it creates the
 * ring. ShowResponse swaps the ring for a fading circle sized by how early or late the response
 * was, and Destroy kills the tracked tweens.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ProgressRing
{
    public bool InProgress { get; private set; }
    public Image Instance
    {
        get { return progressIndicator; }
    }
    
    private double attackTime;
    private double attackEndTime;
    private TimeContext timeContext;
    private BeatSystem beatSystem;
    private Image progressIndicatorTemplate;
    private GameObject latencyCircleTemplate;
    private float alpha;

    private Image progressIndicator;
    private Updater updater;
    /// <summary>
    /// Scale units per second of lead time, also used to size the response circle.
    /// </summary>
    private float ScalePerSecond
    {
        get { return 4; }
    }
    private TweenTracker tweenTracker = new TweenTracker();
    
    public ProgressRing(double attackTime, double attackEndTime, TimeContext timeContext, BeatSystem beatSystem, Image progressIndicatorTemplate, GameObject latencyCircleTemplate, float alpha = 1)
    {
        this.attackTime = attackTime;
        this.attackEndTime = attackEndTime;
        this.timeContext = timeContext;
        this.beatSystem = beatSystem;
        this.progressIndicatorTemplate = progressIndicatorTemplate;
        this.latencyCircleTemplate = latencyCircleTemplate;
        this.alpha = alpha;
    }

    public void Show()
    {
        InProgress = true;
        progressIndicator = Object.Instantiate(progressIndicatorTemplate, progressIndicatorTemplate.transform.parent);
        progressIndicator.gameObject.SetActive(true);
        // Starts at half the given alpha and fades up to the full alpha over 0.1 s.
        progressIndicator.color = progressIndicator.color.WithA(0.5f * alpha);
        Tween fadeOutTween = progressIndicator.DOFade(1f * alpha, 0.1f).SetEase(Ease.Linear);

        var startScale = progressIndicatorTemplate.transform.localScale + (Vector3.one * (beatSystem.SecondsPerBeat * ScalePerSecond));
        // Example: at 0.5 s per beat with template scale 1, the start scale is 3. One beat before
        // the attack, progress is 0 and scale is 3; at the attack, scale is 1; after it, the
        // unclamped lerp shrinks the ring further.
        float startZoomProgress = 1f - (float)(attackTime - timeContext.PreciseTime) / beatSystem.SecondsPerBeat;
        progressIndicator.transform.localScale = Vector3.LerpUnclamped(startScale, progressIndicatorTemplate.transform.localScale, startZoomProgress);
        tweenTracker.Register(fadeOutTween);

        // The update action is added only once and keeps using the start scale from this call.
        if (updater == null)
        {
            updater = progressIndicator.gameObject.AddComponent<Updater>();
            updater.AddOnPreRenderAction(() =>
                {
                    if (InProgress)
                    {
                        float zoomProgress = 1f - (float)(attackTime - timeContext.PreciseTime) / beatSystem.SecondsPerBeat;
                        progressIndicator.transform.localScale = Vector3.LerpUnclamped(startScale, progressIndicatorTemplate.transform.localScale, zoomProgress);
                    }
                });
        }
    }

    public void ShowResponse(double responseTime)
    {
        progressIndicator.DOKill();
        progressIndicator.gameObject.SetActive(false);

        var latencyCircle = Object.Instantiate(latencyCircleTemplate, latencyCircleTemplate.transform.parent);
        latencyCircle.gameObject.SetActive(true);
        // A response 0.05 s after the attack gives 1 − 0.05 × 4 = 0.8, one 0.05 s early gives 1.2,
        // and an on-time response gives 1.
        latencyCircle.transform.localScale = Vector3.one * (1 + (float)(attackTime - responseTime) * ScalePerSecond);
        Image latencyCircleImage = latencyCircle.GetComponent<Image>();
        // Multiplying by (1,1,1,0) keeps the colour and targets zero alpha; the circle destroys
        // itself once the fade completes.
        Tween fadeOutTween = latencyCircleImage.DOColor(latencyCircleImage.color * new Color(1, 1, 1, 0), 0.3f ).OnComplete(() =>
        {
            Object.Destroy(latencyCircleImage.gameObject);
        });
        tweenTracker.Register(fadeOutTween);
    }

    public void Hide()
    {
        progressIndicator.DOKill();
        progressIndicator.gameObject.SetActive(false);
    }
    
    public void Destroy(float delay = 0f)
    {
        tweenTracker.KillTrackedTweens();
        Object.Destroy(progressIndicator.gameObject, delay);
    }
}
