/*
 * Builds a UI marker that follows a world target on screen and warns of an incoming attack. Each
 * LateUpdate projects a point 2.5 units above the target through the world and UI cameras into
 * canvas coordinates, then fades the content images as time moves from attackTime to
 * attackEndTime. ShowIncomingAttack replaces the progress ring for the attack, and ShowResponse
 * and ShowMissed tint the images. Start reads the time context from its provider, so Init has to
 * supply the providers before Start when the inspector leaves them unset.
 */
using System.Linq;
using DG.Tweening;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.UI;

public class AttackWarningIndicator : MonoBehaviour
{
    [SerializeField] ValueProvider<TimeContext> timeContextProvider;
    [SerializeField] ValueProvider<RythmContext> rhythmContextProvider;

    TimeContext TimeContext => timeContextProvider.Result?.GetValue();
    BeatSystem BeatSystem => rhythmContextProvider.Result.GetValue().BeatSystem;

    [SerializeField] GameObject content; // enable disable to show/hide indicator (of path)
    [SerializeField] Image progressIndicatorTemplate;
    [SerializeField] GameObject latencyCircleTemplate;

    Transform target;

    Camera uiCamera, worldCamera;
    RectTransform rectTransform;
    Canvas canvas;

    ProgressRing defaultProgressRing;
    public bool InProgress => defaultProgressRing != null && defaultProgressRing.InProgress;

    double attackTime;
    double attackEndTime;

    Image[] contentImages;
    TweenTracker tweenTracker = new TweenTracker();

    void Awake()
    {
        rectTransform = this.GetComponent<RectTransform>();
        // Anchoring at the bottom-left corner makes anchoredPosition a position measured from the
        // screen corner.
        rectTransform.anchorMin = rectTransform.anchorMax = Vector2.zero;

        worldCamera = Camera.main;
        // A camera tagged UICamera must exist, or First throws.
        uiCamera = Camera.allCameras.First(x => x.CompareTag("UICamera"));

        canvas = GetComponentInParent<Canvas>();

        progressIndicatorTemplate.gameObject.SetActive(false);
        content.gameObject.SetActive(false);
        latencyCircleTemplate.gameObject.SetActive(false);
        
        contentImages = content.GetComponentsInChildren<Image>();
    }


    void Start()
    {
        TimeContext.OnPauseChanged += TimeContext_OnPauseChanged;
    }

    void OnDestroy()
    {
        defaultProgressRing?.Destroy(0);
        tweenTracker.KillTrackedTweens(false);

        // The provider result may already be gone during teardown, so the handler is removed only
        // when the context resolves.
        if (TimeContext != null)
        {
            TimeContext.OnPauseChanged -= TimeContext_OnPauseChanged;
        }
    }

    void LateUpdate()
    {
        if (target == null) return;

        var uiWorldPos = worldCamera.WorldToViewportPoint(target.position + Vector3.up * 2.5f);
        var uiPoint = uiCamera.ViewportToScreenPoint(uiWorldPos);

        // Dividing by the scale factor turns screen pixels into canvas units.
        uiPoint /= canvas.scaleFactor;

        rectTransform.anchoredPosition = uiPoint;

        // Alpha runs from 1 to 0; with attackTime 10, end 12 and time 11 it is 0.5, staying 1
        // before the window and 0 after it.
        var advancement = 1 - Mathf.InverseLerp((float)attackTime, (float)attackEndTime, TimeContext.PreciseTime);
        foreach (var graphic in contentImages)
        {
            graphic.color = graphic.color.WithA(advancement);
        }
    }

    public void Init(ValueProvider<TimeContext> timeContextProvider,
        ValueProvider<RythmContext> rhythmContextProvider, Transform target)
    {
        this.timeContextProvider = timeContextProvider;
        this.rhythmContextProvider = rhythmContextProvider;
        this.target = target;
    }

    void TimeContext_OnPauseChanged(bool paused)
    {
        // Pause changes are passed to the tracked tweens through the time context helper.
        TimeContextUtils.UpdateTweenTracker(TimeContext, tweenTracker);
    }

    public void ShowIncomingAttack(double attackTime, double attackEndTime)
    {
        ShowIncomingAttack(attackTime, attackEndTime, false);
    }

    /// <summary>
    /// Stores the window, shows the content and swaps any earlier ring for a new one built on the
    /// new times.
    /// </summary>
    public void ShowIncomingAttack(double attackTime, double attackEndTime, bool showFillProgress)
    {
        this.attackTime = attackTime;
        this.attackEndTime = attackEndTime;

        content.gameObject.SetActive(true);

        defaultProgressRing?.Destroy(0);
        defaultProgressRing = CreateProgressRing(attackTime, attackEndTime);
    }

    /// <summary>
    /// Only the fade window moves; an existing ring keeps its original times.
    /// </summary>
    public void SetAttackTime(double attackTime, double attackEndTime)
    {
        this.attackTime = attackTime;
        this.attackEndTime = attackEndTime;
    }

    public void ShowBody()
    {
        content.gameObject.SetActive(true);
    }

    public ProgressRing CreateProgressRing(double attackTime, double attackEndTime, float alpha = 1)
    {
        var ring = new ProgressRing(attackTime, attackEndTime, TimeContext, BeatSystem, progressIndicatorTemplate, latencyCircleTemplate, alpha);
        ring.Show();
        return ring;
    }

    public void ShowResponse(double responseTime)
    {
        foreach (var image in contentImages)
        {
            // Each color is averaged with green while its alpha is kept, so repeated calls push it
            // further toward green.
            image.color = (((image.color + Color.green) / 2)).WithA(image.color.a);
        }

        defaultProgressRing?.ShowResponse(responseTime);
    }

    public void ShowMissed()
    {
        var images = content.GetComponentsInChildren<Image>();
        foreach (var image in images)
        {
            image.color = (((image.color + Color.red) / 2)).WithA(image.color.a);
        }

        // The content shrinks to 80% as a missed cue; nothing in this class restores the scale.
        content.transform.localScale = Vector3.one * 0.8f;
        defaultProgressRing?.Hide();
    }

    public void Cancel()
    {
        defaultProgressRing?.Hide();
        content.gameObject.SetActive(false);
    }

    public void Destroy()
    {
        defaultProgressRing?.Destroy(0);
        defaultProgressRing = null;
        // The ring is already destroyed and cleared, so OnDestroy's ring call finds null.
        Destroy(gameObject);
    }
}
