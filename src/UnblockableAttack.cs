/*
 * Runs an enemy's unblockable attack. When the attack window closes, the enemy stops moving and an
 * area indicator appears, growing from half to full scale over 0.25 s. At beat end, movement
 * resumes and the indicator hides. Any hit result dashes the enemy forward.
 */
using DG.Tweening;
using EnemyAISystems;
using System.Collections.Generic;
using UnityEngine;

public class UnblockableAttack : MonoBehaviour, IEnemyAttackComponent, IAttackLifeCycleComponent, IAttackHitResult
{
    public GameObject User { get; set; }

    [SerializeField] private GameObject attackAreaIndicator;
    [SerializeField] private EnemyAI enemyAI;
    [SerializeField] private MovementController movementController;
    [SerializeField] private InstantDash dash;
    [SerializeField] private float dashRange = 4;

    private Vector3 originalAreaIndicatorScale;
    private Tween indicatorTween;

    private void Awake()
    {
        attackAreaIndicator.SetActive(false);
        originalAreaIndicatorScale = attackAreaIndicator.transform.localScale;
    }

    public void OnPerform(IReadOnlyList<Entity> targets)
    {
    }

    public void Prepare(TimedEvent timedEvent)
    {
    }

    public virtual void OnWindowClose(TimedEvent timedEvent)
    {
        enemyAI.DisableMovement();
        movementController.ForceStop();
        attackAreaIndicator.gameObject.SetActive(true);
        // Killing the old tween and restoring the scale first means each repeat grows to the
        // authored size, even when an earlier grow was cut short.
        indicatorTween?.Kill();
        attackAreaIndicator.transform.localScale = originalAreaIndicatorScale;
        indicatorTween = attackAreaIndicator.transform
            .DOScale(originalAreaIndicatorScale * 0.5f, 0.25f)
            .From();
    }

    public virtual void OnBeatEnd(TimeWindowManager.WindowResult windowResult)
    {
        enemyAI.EnableMovement();
        attackAreaIndicator.gameObject.SetActive(false);
    }

    public void OnHitResult(IReadOnlyList<TargetHit> targetHits, bool useHitFX)
    {
        // The dash runs on every hit result, whether or not any target was hit, covering dashRange
        // (4 by default) along the object's forward.
        dash.DashInDirection(transform.forward, dashRange);
    }

    public void OnInterrupt()
    {
        attackAreaIndicator.gameObject.SetActive(false);
        indicatorTween?.Kill();
    }
}
