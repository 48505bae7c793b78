/*
 * Shows one chapter's name and number and animates the panel between three target states: shown,
 * hidden to the left and hidden to the right. Awake builds the states once, and each public method
 * either snaps or tweens the animation context to one of them. Content is set before showing, so
 * the text is in place when the panel becomes visible.
 */
using DG.Tweening;
using MibeNo.UI.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI.Extensions;

public class ChapterSlideContent : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI chapterNameText;
    [SerializeField] private TextMeshProUGUI chapterNumberText;
    
    /// <summary>
    /// Each state combines position, scale and alpha over 1 second with OutCubic easing.
    /// </summary>
    private TargetStateAnimationsContext animationsContext = new();
    private CombinedTargetStateAnimation hiddenOnLeftState;
    private CombinedTargetStateAnimation hiddenOnRightState;
    private CombinedTargetStateAnimation shownState;
    
    private void Awake()
    {
        const float animationDuration = 1;
        // The cast assumes the component sits on a UI object whose transform is a RectTransform.
        var rectTransform = (RectTransform)transform;
        var ease = Ease.OutCubic;
        
        // Hidden states sit 500 units off-center at half scale and zero alpha; they differ only in
        // the sign of the x offset.
        hiddenOnLeftState = new CombinedTargetStateAnimation(new ITargetStateAnimation[]
        {
            new AnchoredPositionTargetStateAnimation(rectTransform, new Vector2(-500, 0), animationDuration, ease),
            new ScaleTargetStateAnimation(rectTransform, 0.5f * Vector3.one, animationDuration: animationDuration, easeType: ease),
            new AlphaTargetStateAnimation(rectTransform.gameObject.GetOrAddComponent<CanvasGroup>(), 0, animationDuration, ease)
        });
        
        hiddenOnRightState = new CombinedTargetStateAnimation(new ITargetStateAnimation[]
        {
            new AnchoredPositionTargetStateAnimation(rectTransform, new Vector2(500, 0), animationDuration, ease),
            new ScaleTargetStateAnimation(rectTransform, 0.5f * Vector3.one, animationDuration: animationDuration, easeType: ease),
            new AlphaTargetStateAnimation(rectTransform.gameObject.GetOrAddComponent<CanvasGroup>(), 0, animationDuration, ease)
        });
        
        shownState = new CombinedTargetStateAnimation(new ITargetStateAnimation[]
        {
            new AnchoredPositionTargetStateAnimation(rectTransform, new Vector2(0, 0), animationDuration, ease),
            new ScaleTargetStateAnimation(rectTransform, Vector3.one, animationDuration: animationDuration, easeType: ease),
            new AlphaTargetStateAnimation(rectTransform.gameObject.GetOrAddComponent<CanvasGroup>(), 1, animationDuration, ease),
        });
    }

    /// <summary>
    /// Snapping to the right-hidden state first makes the tween always start from the right,
    /// whatever state the panel was in.
    /// </summary>
    public void ShowFromRight(Chapter chapter)
    {
        SetContent(chapter);
        animationsContext.GoToStateInstant(hiddenOnRightState);
        animationsContext.GoToState(shownState);
    }

    public void ShowInstant(Chapter chapter)
    {
        SetContent(chapter);
        animationsContext.GoToStateInstant(shownState);
    }
    
    /// <summary>
    /// Hiding to the right leaves the panel where ShowFromRight starts.
    /// </summary>
    public void HideInstant()
    {
        animationsContext.GoToStateInstant(hiddenOnRightState);
    }

    void SetContent(Chapter chapter)
    {
        chapterNameText.GetComponent<LocalizeStringEvent>().StringReference = chapter.LocalizedName;
        // The displayed number is one-based: Index 0 shows "1".
        chapterNumberText.text = $"{chapter.Index + 1}";
    }

    /// <summary>
    /// This tweens out and does not change the content.
    /// </summary>
    public void HideToLeft()
    {
        animationsContext.GoToState(hiddenOnLeftState);
    }
}
