/*
 * Tweens this object toward an end point along a curve, tracking each tween so it is killed on
 * destroy.
 */
using DG.Tweening;
using UnityEngine;

public class CarController : MonoBehaviour
{
    private TweenTracker tweenTracker = new TweenTracker();
    
    private void OnDestroy() {
        tweenTracker.KillTrackedTweens(false);
    }
    
    public void Move(Transform startPoint, Transform endPoint, float duration, AnimationCurveObject curve)
    {
        if (startPoint != null)
        {
            transform.position = startPoint.position;
        }
        // The target is converted into parent space because DOLocalMove expects local coordinates.
        var tween = transform.DOLocalMove(transform.parent.InverseTransformPoint(endPoint.position), duration)
            .SetEase(curve.Curve);
        
        tweenTracker.Register(tween);
    }
}
