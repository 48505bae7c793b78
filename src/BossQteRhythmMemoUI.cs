/*
 * Runs a boss QTE panel that reveals a row of rhythm icons one at a time, marks beats as reached
 * or hit, shows an input counter, and slides two indicators toward a target time. Init must run
 * before Show, because Update reads rhythmContext once shown is true and ShowNextIcon needs the
 * world origin. Show sizes the pooled slots to the sequence, hides them and resets
 * iconsShownCount; each ShowNextIcon then fills the next slot in order. Every tween is registered
 * with tweenTracker, so OnDestroy can kill them all.
 */
using System.Linq;
using DG.Tweening;
using MibeNo.Audio;
using MibeNo.UI.Animations;
using MibeNo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BossQteRhythmMemoUI : MonoBehaviour
{
    [field: SerializeField] private FieldPool<RectTransform> rhythmIconSlotsPool;
    [field: SerializeField] private EntryAnimation entryAnimation;
    [field: SerializeField] private SoundEffect iconShowSound;
    [field: Space]
    [SerializeField] private TextMeshProUGUI inputsCountText;
    [SerializeField] private EntryAnimation inputsCountEntryAnimation;
    [SerializeField] private Image inputsCountIcon;
    [SerializeField] private AdaptiveInputActionIcon inputIcon;
    [field: SerializeField] private Image rhythmIndicatorLeft;
    [field: SerializeField] private Image rhythmIndicatorRight;
    [field: SerializeField] private Image beatHitFlyIconTemplate;

    private RythmContext rhythmContext;
    private Transform rhythmIconAnimationWorldOrigin;
    private Camera worldCamera;
    private Camera uiCamera;
    private TweenTracker tweenTracker = new TweenTracker();
    private int iconsShownCount;
    /// <summary>
    /// Null means neither Show nor Hide has run yet; Start only hides the panel in that case, so a
    /// Show that runs before Start is not undone.
    /// </summary>
    private bool? shown;
    private Color inputsCountTextOriginalColor;
    /// <summary>
    /// Target time in the same clock as rhythmContext.TimeContext.PreciseTime; Update compares the
    /// two.
    /// </summary>
    private double rhythmIndicatorsTargetTime;

    private void Awake()
    {
        worldCamera = Camera.main;
        // First throws if no camera named "UICamera" exists.
        uiCamera = Camera.allCameras.First(x => x.name == "UICamera");
        inputsCountTextOriginalColor = inputsCountText.color;
        // The template stays inactive; ShowBeatHit clones it and activates only the clone.
        beatHitFlyIconTemplate.gameObject.SetActive(false);
    }

    private void Start()
    {
        if (shown == null)
        {
            entryAnimation.HideInstant();
            inputsCountEntryAnimation.HideInstant();
            shown = false;
        }
    }

    private void OnDestroy()
    {
        tweenTracker.KillTrackedTweens();
    }

    private void Update()
    {
        if (shown != true)
            return;
        
        // Animate rhythm indicators
        float progress = (float)(rhythmIndicatorsTargetTime - rhythmContext.TimeContext.PreciseTime);

        progress = Mathf.Max(progress, 0f); // Don't want it to move back in space when it passes the target
        
        const float spacePerSecond = 250f;
        
        rhythmIndicatorLeft.rectTransform.SetAnchoredPositionX(-1f * progress * spacePerSecond);
        rhythmIndicatorRight.rectTransform.SetAnchoredPositionX(progress * spacePerSecond);
    }

    public void Init(RythmContext rhythmContext, Transform rhythmIconAnimationWorldOrigin, InputActionsSystem.IInputAction inputAction)
    {
        this.rhythmContext = rhythmContext;
        this.rhythmIconAnimationWorldOrigin = rhythmIconAnimationWorldOrigin;
        inputIcon.SetAction(inputAction);
    }

    public void Show(int sequenceLength)
    {
        shown = true;
        iconsShownCount = 0;
        
        // One slot per sequence step; ShowNextIcon and the beat index arguments must stay below
        // sequenceLength.
        rhythmIconSlotsPool.PrepareInstances((sequenceLength));
        foreach (RectTransform rhythmIconSlot in rhythmIconSlotsPool.Instances)
        {
            Component slotComponent = rhythmIconSlot.transform;
            Image iconImage = slotComponent.GetComponentInChildren<Image>();
            // Alpha 0 keeps every slot invisible until ShowNextIcon fades it in, and the outline
            // stays off until ShowBeatHit enables it.
            iconImage.color = iconImage.color.WithA(0f);
            slotComponent.GetComponentInChildren<Outline>().enabled = false;
        }
        
        // Kills any fade left over from ShowRhythmIndicators, so it cannot overwrite the reset
        // alpha.
        rhythmIndicatorLeft.DOKill();
        rhythmIndicatorLeft.color = rhythmIndicatorLeft.color.WithA(0f);
        
        rhythmIndicatorRight.DOKill();
        rhythmIndicatorRight.color = rhythmIndicatorRight.color.WithA(0f);

        // The counter stays hidden until ShowInputsCount is called.
        inputsCountEntryAnimation.HideInstant();
        
        entryAnimation.Show();
    }

    public void Hide()
    {
        shown = false;
        entryAnimation.Hide();
    }

    public void ShowInputsCount()
    {
        inputsCountEntryAnimation.Show();
    }

    public void SetInputsCount(int count)
    {
        inputsCountText.text = $"x{count}";
    }

    public void HighlightInputsCountFailed()
    {
        // 75% of the way from white to red; both the text and the icon then tween back to the
        // text's original colour over 0.2 s.
        Color targetColor = Color.Lerp(Color.white, Color.red, 0.75f);
        
        inputsCountText.DOKill();
        inputsCountText.color = targetColor;
        var tween1 = inputsCountText.DOColor(inputsCountTextOriginalColor, 0.2f);
        
        inputsCountIcon.DOKill();
        inputsCountIcon.color = targetColor;
        var tween2 = inputsCountIcon.DOColor(inputsCountTextOriginalColor, 0.2f);
        
        tweenTracker.Register(tween1, tween2);
        
        ScaleHighlight();
    }

    public void HighlightInputsCountChanged()
    {
        ScaleHighlight();
    }

    private void ScaleHighlight()
    {
        // Kills the previous scale tween on each transform, so repeated highlights do not stack.
        inputsCountText.transform.DOKill();
        var tween1 = inputsCountText.transform.DOScale(1.2f , 0f).From();
        
        inputsCountIcon.transform.DOKill();
        var tween2 = inputsCountIcon.transform.DOScale(1.2f , 0f).From();
        
        tweenTracker.Register(tween1, tween2);
    }

    public void ShowNextIcon()
    {
        RectTransform currentIconTransform = rhythmIconSlotsPool.Instances[iconsShownCount];
        Image currentIconImage = currentIconTransform.GetComponentInChildren<Image>();
        
        // The icon starts at the screen position of a point one unit above the world origin,
        // expressed in the slot's local space and at half scale. It then moves to the slot's
        // centre (zero) and grows to full size over 0.05 s.
        currentIconImage.rectTransform.anchoredPosition = WorldToAnchoredPosition(currentIconTransform, rhythmIconAnimationWorldOrigin.transform.position + Vector3.up * 1);
        currentIconImage.transform.localScale = Vector3.one * 0.5f;
        
        var tween1 = currentIconImage.rectTransform.DOAnchorPos(Vector2.zero, 0.05f);
        var tween2 = currentIconImage.rectTransform.DOScale(1f, 0.05f);
        var tween3 = currentIconImage.DOFade(1f, 0.05f);
        currentIconImage.color = currentIconImage.color.WithA(1f);
        
        tweenTracker.Register(tween1, tween2, tween3);

        // Advances the cursor so the next call fills the next slot.
        iconsShownCount++;
    }

    public void ScheduleShowIconSound(double dspTime)
    {
        // Schedules the sound on the audio DSP clock, so it can land exactly on a beat.
        iconShowSound.PlayScheduled(dspTime);
    }

    public void ShowBeatReached(int beatIconIndex)
    {
        var iconTransform = rhythmIconSlotsPool.Instances[beatIconIndex];
        var icon = iconTransform.GetComponentInChildren<Image>();

        // With From, the icon jumps to y = 25 and eases back down to its resting y over 0.2 s.
        var tween1 = icon.rectTransform.DOAnchorPosY(25f, 0.2f).SetEase(Ease.OutSine).From();
        
        tweenTracker.Register(tween1);
    }

    public void ShowBeatHit(int beatIconIndex)
    {
        // Highlighting the icon
        var iconSlot = rhythmIconSlotsPool.Instances[beatIconIndex];
        
        // The outline stays on until the next Show turns it off again.
        var highlight = iconSlot.GetComponentInChildren<Outline>();
        highlight.enabled = true;
        
        // Spawning fly icon
        var flyIcon = Instantiate(beatHitFlyIconTemplate, iconSlot.transform);
        flyIcon.gameObject.SetActive(true);

        var flyIconTransform = flyIcon.rectTransform;
        // Centre anchors make anchoredPosition an offset from the slot's centre, so the tween to
        // zero ends in the middle of the slot.
        flyIconTransform.anchorMin = new Vector2(0.5f, 0.5f);
        flyIconTransform.anchorMax = new Vector2(0.5f, 0.5f);
        
        // Get the screen point of the input icon
        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(null,inputsCountIcon.transform.position);

        // Convert the screen point to the local point of the rect
        RectTransformUtility.ScreenPointToLocalPointInRectangle(iconSlot, screenPoint, null, out var localPoint);

        // The clone starts at the counter icon's position. Both conversions pass a null camera,
        // which treats the canvas as screen-space overlay.
        flyIcon.rectTransform.anchoredPosition = localPoint;

        // Animate
        var tween1 = flyIcon.rectTransform.DOAnchorPos(Vector2.zero, 0.05f).OnComplete(() =>
        {
            // Destroys the clone when it arrives, 0.05 s later.
            Destroy(flyIcon.gameObject);
        });
        
        tweenTracker.Register(tween1);
    }
    
    /// <summary>
    /// Projects a world point through the world camera into viewport coordinates, maps those to the
    /// UI camera's screen pixels, then into the parent's local space. For example, viewport (0.5,
    /// 0.5) becomes the centre of the UI camera's screen.
    /// </summary>
    private Vector2 WorldToAnchoredPosition(RectTransform parent, Vector3 worldPosition)
    {
        var viewportPosition = worldCamera.WorldToViewportPoint(worldPosition);
        var currentScreenPositionByUiCamera = uiCamera.ViewportToScreenPoint(viewportPosition);
        
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, currentScreenPositionByUiCamera, null, out var anchoredPosition);
        return anchoredPosition;
    }

    public void ShowRhythmIndicators(double targetTime)
    {
        // Update moves the indicators toward this time while they fade in over 0.5 s.
        rhythmIndicatorsTargetTime = targetTime;
        
        var tween1 = rhythmIndicatorLeft.DOFade(1f, 0.5f);
        var tween2 = rhythmIndicatorRight.DOFade(1f, 0.5f);

        tweenTracker.Register(tween1, tween2);
    }
}
