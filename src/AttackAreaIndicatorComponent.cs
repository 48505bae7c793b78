/*
 * Shows a hit-area indicator object when an attack's timing window closes, and hides it again when
 * the attack is performed or interrupted. On Start it caches the indicator's scale and hides it.
 * When a level instance exists, it also hands the level's transform to the indicator's pixel
 * snapping. It subscribes to pause changes so the tracked tweens follow the time context, and on
 * destroy it unsubscribes and kills them.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class AttackAreaIndicatorComponent : MonoBehaviour, IEnemyAttackComponent, IAttackLifeCycleComponent
{
    [SerializeField]
    private GameObject hitAreaIndicator;

    [SerializeField]
    private ValueProvider<TimeContext> timeContextProvider;

    [SerializeField]
    private ValueProvider<RythmContext> rythmContextProvider;

    private BeatSystem BeatSystem => rythmContextProvider.Result.GetValue().BeatSystem;
    private TimedEventsQueue TimedEventsQueue => rythmContextProvider.Result.GetValue().TimedEventsQueue;

    private TweenTracker tweenTracker = new TweenTracker();
    private Tween disableHitAreaIndicatorTween;
    private Vector3 originalHitIndicatorScale;
    private TimeContext TimeContext => timeContextProvider.Result.GetValue();

    public GameObject User { get; set; }

    private void Start()
    {
        // The time context provider must be resolved by Start; OnDestroy removes this same
        // handler.
        TimeContext.OnPauseChanged += TimeContext_OnPauseChanged;
        originalHitIndicatorScale = hitAreaIndicator.transform.localScale;
        hitAreaIndicator.gameObject.SetActive(false);

        if (Singleton<GameplayManager>.GetInstance().LevelInstance != null)
        {
            hitAreaIndicator.GetComponent<ObjectRenderSnapable>().PixelGridReference = Singleton<GameplayManager>.GetInstance().LevelInstance.transform;
        }
        else
        {
            Debug.LogWarning("Area indicator doesn't have PixelGridReference");
        }
    }

    private void OnDestroy()
    {
        TimeContext.OnPauseChanged -= TimeContext_OnPauseChanged;
        tweenTracker.KillTrackedTweens(false);
    }

    private void TimeContext_OnPauseChanged(bool obj)
    {
        // The bool argument is ignored; the tracker is updated from the time context itself.
        TimeContextUtils.UpdateTweenTracker(TimeContext, tweenTracker);
    }

    public void OnPerform(IReadOnlyList<Entity> targets)
    {
        hitAreaIndicator.gameObject.SetActive(false);
    }

    public void Prepare(TimedEvent timedEvent) { }

    public void OnWindowClose(TimedEvent timedEvent)
    {
        hitAreaIndicator.gameObject.SetActive(true);
    }

    public void OnInterrupt()
    {
        disableHitAreaIndicatorTween?.Kill();
        hitAreaIndicator.gameObject.SetActive(false);
    }
}
