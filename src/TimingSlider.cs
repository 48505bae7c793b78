/*
 * Draws a straight timing bar between a start and an end point in UI space, with line renderers
 * for background, outlines and progress fill plus markers for a target position and the current
 * progress. Each setter stores one value and calls UpdateUI, which re-centres the rect between the
 * endpoints and rebuilds every line and marker from the stored state. PlayShowAnim adds a short
 * vertical pop-in whose tween is tracked so it is killed on destroy.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI.Extensions;

public class TimingSlider : MonoBehaviour
{
    [SerializeField]
    private UILineRenderer innerOutline;
    [SerializeField]
    private UILineRenderer outerOutline;
    [SerializeField]
    private UILineRenderer barBackground;
    [SerializeField, Space]
    private UILineRenderer[] barFillLines;
    [SerializeField]
    private GameObject fill;
    [SerializeField, Space]
    private RectTransform targetIndicator;
    [SerializeField]
    private RectTransform progressIndicator;

    private RectTransform rectTransform;

    private Vector2 startPos;
    private Vector2 endPos;

    private float targetNormalizedPos;
    private float progress;

    private TweenTracker tweenTracker = new TweenTracker();

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();

        // Zero anchors make anchoredPosition measured from the parent's bottom-left corner, which
        // the endpoint maths in UpdateUI relies on.
        rectTransform.anchorMin = rectTransform.anchorMax = Vector2.zero;
        targetIndicator.anchorMin = targetIndicator.anchorMax = Vector2.zero;
        progressIndicator.anchorMin = progressIndicator.anchorMax = Vector2.zero;
    }

    private void OnDestroy()
    {
        tweenTracker.KillTrackedTweens(false);
    }

    public void Configure(bool showFill)
    {
        fill.SetActive(showFill);
    }

    public void SetStartPosition(Vector2 pos)
    {
        startPos = pos;
        UpdateUI();
    }

    public void SetEndPosition(Vector2 pos)
    {
        endPos = pos;
        UpdateUI();
    }

    public void SetPositionAndLength(Vector2 pos, float length)
    {
        var canvas = GetComponentInParent<Canvas>();
        // The half-length is scaled up and then the whole result divided by scaleFactor, so pos is
        // converted from pixels while length stays in canvas units: pos (200,100), length 100,
        // scale 2 gives start (50,50) and end (150,50).
        startPos = pos + Vector2.left * (length / 2) * canvas.scaleFactor;
        endPos = pos + Vector2.right * (length / 2) * canvas.scaleFactor;

        startPos /= canvas.scaleFactor;
        endPos /= canvas.scaleFactor;

        UpdateUI();
    }

    public void SetProgress(float progress)
    {
        this.progress = progress;
        UpdateUI();
    }

    public void SetTargetPosition(float normalizedPos)
    {
        targetNormalizedPos = normalizedPos;
        UpdateUI();
    }

    public void PlayShowAnim()
    {
        // Starts squashed to half height and grows back to full height over 0.075 seconds.
        transform.localScale = new Vector3(1, 0.5f, 1);
        var tween = transform.DOScaleY(1f, 0.075f).SetEase(Ease.OutCubic);
        tweenTracker.Register(tween);
    }

    private void UpdateUI()
    {
        // The rect sits at the midpoint and every line point is expressed relative to it.
        rectTransform.anchoredPosition = (startPos + endPos) / 2;
        Vector2 localStartPos = startPos - rectTransform.anchoredPosition;
        Vector2 localEndPos = endPos - rectTransform.anchoredPosition;

        // The background starts 2 units in along the bar, the inner outline 1 unit in, and the
        // outer outline 4 units before the start and 3 past the end, giving it a border around the
        // others.
        barBackground.Points[0] = localStartPos + GetSliderDirection() * 2;
        foreach (var line in barFillLines)
        {
            line.Points[0] = localStartPos;
        }
        innerOutline.Points[0] = localStartPos + GetSliderDirection();
        outerOutline.Points[0] = localStartPos - GetSliderDirection() * 4;

        barBackground.Points[1] = localEndPos;
        foreach (var line in barFillLines)
        {
            // Unclamped, so progress outside 0..1 draws the fill beyond the bar's ends.
            line.Points[1] = Vector2.LerpUnclamped(localStartPos, localEndPos, progress);
        }
        innerOutline.Points[1] = localEndPos;
        outerOutline.Points[1] = localEndPos + GetSliderDirection() * 3;

        // Points are edited in place, so each graphic must be marked dirty for Unity UI to rebuild
        // its mesh.
        barBackground.SetAllDirty();
        foreach (var line in barFillLines)
        {
            line.SetAllDirty();
        }

        innerOutline.SetAllDirty();
        outerOutline.SetAllDirty();

        // Angle of the bar measured from the positive x axis; a zero-length bar gives a zero
        // direction and no rotation.
        var targetIndicatorRotation = Quaternion.Euler(0, 0, Vector2.SignedAngle(Vector2.right, GetSliderDirection()));
        targetIndicator.anchoredPosition = Vector2.LerpUnclamped(localStartPos, localEndPos, targetNormalizedPos);
        targetIndicator.localRotation = targetIndicatorRotation;

        progressIndicator.anchoredPosition = Vector2.LerpUnclamped(localStartPos, localEndPos, progress);
        progressIndicator.rotation = targetIndicatorRotation;
    }

    private Vector2 GetSliderDirection()
    {
        // Normalized vector from start to end; it is zero when both points coincide.
        return (endPos - startPos).normalized;
    }

    private float GetSliderLength()
    {
        return (startPos - endPos).magnitude;
    }
}
