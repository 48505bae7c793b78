/*
 * Draws a segmented bar in which the first currentValue pooled images are shown as full. SetMax
 * sizes the pool and fills the bar; SetValue animates only the segments between the old and new
 * value. Lost segments fade to transparent white and shrink to 0.75; recovered segments tween back
 * to the template's colour and scale.
 */
using DG.Tweening;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.UI;

public class BossStatusBar : MonoBehaviour
{
    [field: SerializeField] private FieldPool<Image> segmentsPool;

    private TweenTracker tweenTracker = new TweenTracker();
    private int currentValue;

    private void OnDestroy()
    {
        tweenTracker.KillTrackedTweens();
    }

    public void SetMax(int max)
    {
        segmentsPool.PrepareInstances(max);
        for (int i = 0; i < segmentsPool.Instances.Count; i++)
        {
            // Keeps only the first max instances active.
            segmentsPool.Instances[i].gameObject.SetActive(i < max);
        }
        
        foreach (var segment in segmentsPool.Instances)
        {
            // A left-edge pivot makes the segment shrink toward its left side.
            segment.rectTransform.pivot = new Vector2(0f, 0.5f);
        }
        
        SetValue(max);
    }

    public void SetValue(int newValue)
    {
        // For example, going from 5 to 2 loses segments 2, 3 and 4, and going from 2 to 4 recovers
        // segments 2 and 3; an equal value does nothing.
        newValue = Mathf.Clamp(newValue, 0, segmentsPool.Instances.Count);

        for (int i = newValue; i < currentValue; i++)
        {
            AnimateSegmentLost(segmentsPool.Instances[i]);
        }

        for (int i = currentValue; i < newValue; i++)
        {
            AnimateSegmentRecovered(segmentsPool.Instances[i]);
        }
        
        
        currentValue = newValue;
    }

    private void AnimateSegmentLost(Image segment)
    {
        segment.DOKill();
        var tween1 = segment.DOColor(new Color(1f, 1f, 1f, 0f), 0.3f).SetEase(Ease.OutCubic);
        
        segment.transform.DOKill();
        var tween2 = segment.transform.DOScale(0.75f, 0.3f).SetEase(Ease.OutCubic);
        
        tweenTracker.Register(tween1, tween2);
    }

    private void AnimateSegmentRecovered(Image segment)
    {
        segment.DOKill();
        var tween1 = segment.DOColor(segmentsPool.InstanceTemplate.color, 0.3f).SetEase(Ease.OutCubic);
        
        segment.transform.DOKill();
        var tween2 = segment.transform.DOScale(segmentsPool.InstanceTemplate.transform.localScale, 0.3f).SetEase(Ease.OutCubic);
        
        tweenTracker.Register(tween1, tween2);
    }
}
