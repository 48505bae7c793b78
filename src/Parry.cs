/*
 * Performs a parry: the character faces the given direction, sound and animation play, an
 * AttackResponse describing which attacks this block handles is built and broadcast, and
 * InProgress stays true for a window timed by a tween. The window tween ignores time scale and is
 * registered with a tracker that is refreshed whenever the time context's pause state changes.
 * Per-attack-type overrides let other code change which attacks can be deflected without touching
 * the default rule.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class Parry : MonoBehaviour
{
    public ReachableTargetDetection ReachableTargetDetection => reachableTargetDetection;
    public float MinDistFromTarget => minDistFromTarget;
    public bool InProgress { get; private set; }
    public System.Action<AttackResponse> OnPerform { get; set; }

    private CombatManager CombatManager => combatManagerProvider.Result.GetValue();
    private TimeContext TimeContext => timeContextProvider.Result.GetValue();

    [SerializeField] private GameObject user;
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private CharacterMovement characterMovement;
    [SerializeField] private ReachableTargetDetection reachableTargetDetection;
    [SerializeField] private InstantDash instantDash;
    [SerializeField] private ValueProvider<TimeContext> timeContextProvider;
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;
    [SerializeField] private MibeNo.Audio.SoundEffect soundEffect;
    [SerializeField] private float duration = 0.3f;
    private Tween progressTween;
    private float minDistFromTarget = 2.25f;
    /// <summary>
    /// Overrides beat the default rule; an entry of false stops deflecting even for types that
    /// deflect by default.
    /// </summary>
    private Dictionary<AttackType, bool> deflectInteractionsOverrides = new Dictionary<AttackType, bool>();
    private TweenTracker tweenTracker = new TweenTracker();

    void Start()
    {
        // TimeContext is fetched through the provider on every access, so the provider must be
        // ready by Start; OnDestroy reads it again to unsubscribe.
        TimeContext.OnPauseChanged += TimeContext_OnPauseChanged;
    }

    void OnDestroy()
    {
        TimeContext.OnPauseChanged -= TimeContext_OnPauseChanged;
    }

    private void TimeContext_OnPauseChanged(bool obj)
    {
        TimeContextUtils.UpdateTweenTracker(TimeContext, tweenTracker);
    }

    public void SetDeflectInteractionOverride(AttackType attackType, bool canDeflect)
    {
        deflectInteractionsOverrides[attackType] = canDeflect;
    }

    public void ClearDeflectInteractionOverride(AttackType attackType)
    {
        deflectInteractionsOverrides.Remove(attackType);
    }

    public AttackResponse Perform(Vector2 direction)
    {
        return Perform(direction, BlockType.Light);
    }

    public AttackResponse Perform(Vector2 direction, BlockType blockType)
    {
        characterMovement.FaceDirection(direction, lockInput: true);
        soundEffect.Play();
        AttackResponse attackResponse = CreateAttackReponse(blockType);
        characterAnimations.Parry.Play();

        // A repeated parry kills the previous window so its delayed call cannot clear InProgress
        // early for the new one.
        if (progressTween.IsActive()) progressTween.Kill();
        InProgress = true;
        // The window lasts duration in real seconds; registering with the tracker exposes it to
        // the pause handling above.
        progressTween = DOVirtual.DelayedCall(duration, () => { InProgress = false; }, ignoreTimeScale: true);
        tweenTracker.Register(progressTween);

        OnPerform?.Invoke(attackResponse);

        return attackResponse;
    }

    /// <summary>
    /// The lambdas capture blockType and the override dictionary itself, so overrides changed after
    /// the response is created still affect its deflect checks.
    /// </summary>
    public AttackResponse CreateAttackReponse(BlockType blockType)
    {
        return new AttackResponse(
            blocker: user,
            canBlockAttackType: attackType =>
            {
                return AttackBlockRelations.IsBlockTypeCorrect(attackType, blockType);
            },
            dodge: blockType == BlockType.Dodge,
            canDeflectAttackType: (attackType) =>
            {
                // With no override every attack type except Shoot can be deflected.
                return deflectInteractionsOverrides.ContainsKey(attackType)
                    ? deflectInteractionsOverrides[attackType] : attackType != AttackType.Shoot;
            });
    }

    private bool CheckTargetIsCorrect(Collider target)
    {
        // A target counts only when it exists and the attack it has registered with the combat
        // manager is not ranged.
        bool isCorrect = target != null;
        if (isCorrect)
        {
            CombatManager.EnemyHasRegisteredAttack(target.GetComponent<Entity>(), out var attack);
            isCorrect = isCorrect && !attack.IsRanged();
        }

        return isCorrect;
    }

    public void Cancel()
    {
        // State is cleared whether or not a tween was active, so Cancel can be called at any time.
        if (progressTween.IsActive())
        {
            progressTween.Kill();
        }

        progressTween = null;
        InProgress = false;
    }

    public bool IsInProgress()
    {
        return InProgress;
    }
}
