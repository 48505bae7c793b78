/*
 * Applies knockback to a rigidbody character, either as a short physics impulse or as a tweened
 * move to a set point. Both paths mark the movement as unstoppable on physicsState and set
 * InProgress, then undo both when a timer or the move tween ends. Their tweens go through
 * tweenTracker, which is refreshed whenever the time context's pause state changes, so pausing
 * reaches running knockbacks.
 */
using DG.Tweening;
using MibeNo.Utility;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class DefaultKnockbackable : MonoBehaviour, IKnockbackable
{
    [SerializeField] private Entity entity;

    /// <summary>
    /// Share of the impulse that is absorbed: 0 keeps all of it and 1 cancels it.
    /// </summary>
    [Range(0, 1f)]
    [SerializeField] private float resistance;

    [SerializeField] private float duration = 0.1f;

    [SerializeField] private float multiplier = 1f;

    [SerializeField] private MovementController movementController;

    [SerializeField] private PhysicsState physicsState;
    [SerializeField] private CharacterDirection characterDirection;

    [field: SerializeField] public bool Active { get; private set; } = true;

    [SerializeField] private ValueProvider<TimeContext> timeContextProvider;

    private Rigidbody rigidbody;

    /// <summary>
    /// Cached in Awake, before any knockback changes drag, and restored when each impulse knockback
    /// ends.
    /// </summary>
    private float originalDrag;

    private TweenTracker tweenTracker = new();

    public bool InProgress { get; private set; }

    private TimeContext TimeContext => timeContextProvider.Result.GetValue();

    private void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
        originalDrag = rigidbody.drag;
    }

    private void Start()
    {
        TimeContext.OnPauseChanged += TimeContext_OnPauseChanged;
    }

    private void OnDestroy()
    {
        TimeContext.OnPauseChanged -= TimeContext_OnPauseChanged;
    }

    private void TimeContext_OnPauseChanged(bool obj)
    {
        TimeContextUtils.UpdateTweenTracker(TimeContext, tweenTracker);
    }

    public void Knockback(Vector3 force)
    {
        if (!Active)
        {
            return;
        }

        rigidbody.drag = multiplier;

        // Each call registers once and its own delayed call unregisters once, so overlapping
        // knockbacks stay paired.
        physicsState.RegisterUnstoppableMovement();
        InProgress = true;

        // Revese drag/physics after durtion
        var endTween = DOVirtual.DelayedCall(duration, () =>
        {
            rigidbody.drag = originalDrag;
            physicsState.UnRegisterUnstoppableMovement();
            InProgress = false;
        });

        tweenTracker.Register(endTween);

        // Force
        rigidbody.velocity = Vector3.Scale(rigidbody.velocity, new Vector3(0.5f, 1, 0.5f));
        
        // Horizontal velocity has just been halved while vertical is kept. For example, force
        // (10,0,0) with resistance 0.25 and multiplier 1 gives an impulse of 7.5 along x.
        rigidbody.AddForce(force * (1f - resistance) * multiplier, ForceMode.Impulse);
    }

    public void KnockbackToDestination(Vector3 destination, float duration, System.Action onFinished)
    {
        void FinishEffect()
        {
            physicsState.UnRegisterUnstoppableMovement();
            InProgress = false;

            entity.OnDied -= HandleEntityDied;

            onFinished?.Invoke();
        }

        // Skipped moves still call onFinished so the caller is not left waiting.
        if (!Active || entity.CurrentHealth <= 0)
        {
            onFinished?.Invoke();
            return;
        }

        rigidbody.velocity = Vector3.zero;
        physicsState.RegisterUnstoppableMovement();
        InProgress = true;

        // Faces away from the destination, so the character is pushed backwards toward it.
        characterDirection.FaceDirection((transform.position - destination).OnlyXZ().normalized, false);

        // Moving
        var moveTween = transform.DOMove(destination, duration);
        var finished = false;
        // DOTween also fires OnKill after OnComplete, and the finished flag stops that second
        // cleanup. A kill before completion, such as from HandleEntityDied, resets the state but
        // does not invoke onFinished.
        moveTween.OnComplete(() => { finished = true; FinishEffect(); }).OnKill(() =>
        {
            if (finished)
            {
                return;
            }
            physicsState.UnRegisterUnstoppableMovement();
            InProgress = false;
        }).SetEase(Ease.Linear);
        moveTween.SetUpdate(true);
        tweenTracker.Register(moveTween);

        // When the entity dies interrupt this tween
        void HandleEntityDied()
        {
            entity.OnDied -= HandleEntityDied;
            moveTween.Kill(false);
        }

        entity.OnDied += HandleEntityDied;
    }

    public void Toggle(bool on)
    {
        Active = on;
    }
}
