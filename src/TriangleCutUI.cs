/*
 * Plays a screen wipe with two triangles that slide in from the left and right until they cover
 * the view, hold, invoke an optional callback and slide back out. Only the anchors move the
 * triangles. At hide progress 0 each triangle sits one full parent width beyond its own edge; at 1
 * both exactly fill the parent.
 */
using DG.Tweening;
using UnityEngine;

public class TriangleCutUI : MonoBehaviour
{
    [SerializeField] private RectTransform leftTriangle;
    [SerializeField] private RectTransform rightTriangle;
    
    private bool? covered;

    private Tween currentSequence;
    
    private void Start()
    {
        if (covered == null)
        {
            covered = false; 
                
            leftTriangle.anchorMin = new Vector2(-1, 0); 
            leftTriangle.anchorMax = new Vector2(0, 1); 
            leftTriangle.anchoredPosition = new Vector2(0, 0);
            
            rightTriangle.anchorMin = new Vector2(1, 0); 
            rightTriangle.anchorMax = new Vector2(2, 1); 
            rightTriangle.anchoredPosition = new Vector2(0, 0);
        }
    }

    public void ShowTransition(float halfTime, float pauseTime, Ease inEase, Ease outEase, System.Action onMiddleReached = null)
    {
        // Starting a transition kills any running one, so its callback never fires. The new cover
        // tween restarts from progress 0, making the triangles jump back off-screen.
        if (currentSequence.IsActive())
        {
            currentSequence.Kill();
        }
        
        var sequence = DOTween.Sequence();
        sequence.Append(DoCover(halfTime, inEase));
        sequence.AppendInterval(pauseTime);
        sequence.AppendCallback(() => onMiddleReached?.Invoke());
        sequence.Append(DoUncover(halfTime, outEase));
        sequence.Play();
        
        currentSequence = sequence;
    }

    private Tween DoCover(float duration, Ease ease)
    {
        float progress = 0;
        // Tweens a captured local float that has no target object and copies it into the anchors
        // on every update.
        return DOTween.To(() => progress, newVal => progress = newVal, 1, duration).SetEase(ease).OnUpdate(() =>
        {
            SetHideProgress(progress);
        });        
    }
    
    private Tween DoUncover(float duration, Ease ease)
    {
        float progress = 1;
        return DOTween.To(() => progress, newVal => progress = newVal, 0, duration).SetEase(ease).OnUpdate(() =>
        {
            SetHideProgress(progress);
        });        
    }

    private void SetHideProgress(float progress)
    {
        leftTriangle.anchorMin = new Vector2(-1 + progress, 0); 
        leftTriangle.anchorMax = new Vector2(0 + progress, 1); 
        leftTriangle.anchoredPosition = new Vector2(0, 0);
            
        rightTriangle.anchorMin = new Vector2(1 - progress, 0); 
        rightTriangle.anchorMax = new Vector2(2 - progress, 1); 
        rightTriangle.anchoredPosition = new Vector2(0, 0);
    }
}
