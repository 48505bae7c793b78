/*
 * Applies knockback to a character in two ways. Knockback adds a scaled force and holds the
 * knocked-back state for a fixed duration. KnockbackToDestination tweens the character to a set
 * point. Both register unstoppable movement and feet particles, and set InProgress, then undo all
 * three when they end. Their tweens go into a tracker, which is refreshed whenever the time
 * context's pause state changes.
 */
using DG.Tweening;
using MibeNo.MovementSystems;
using MibeNo.Utility;
using UnityEngine;
using MibeNo;

public class CharacterControllerKnockbackable : MonoBehaviour, IKnockbackable
{
    [SerializeField]
    private ValueProvider<TimeContext> timeContextProvider;
    [SerializeField]
    private Entity entity;
    /// <summary>
    /// Fraction of knockback force removed; the force is scaled by (1 - resistance).
    /// </summary>
    [SerializeField]
    private float resistance = 0f;
    [SerializeField]
    private float duration = 0.1f;
    [field: SerializeField]
    public bool Active { get; private set; } = true;
    [SerializeField]
    private float multiplier = 1f;
    [SerializeField]
    private CharacterMovementNew characterMovement;
    [SerializeField]
    private PhysicsState physicsState;
    [SerializeField]
    private CharacterDirection characterDirection;
    [SerializeField]
    private FeetParticlesController feetParticlesController;

    public float Resistance { get => resistance; set => resistance = value; }
    public bool InProgress { get; private set; }

    private TweenTracker tweenTracker = new TweenTracker();

    private TimeContext TimeContext => timeContextProvider.Result.GetValue();

    private void Start()
    {
        // Subscribed in Start and removed in OnDestroy, so the handler lives exactly as long as
        // the component.
        TimeContext.OnPauseChanged += TimeContext_OnPauseChanged;
    }

    private void OnDestroy()
    {
        TimeContext.OnPauseChanged -= TimeContext_OnPauseChanged;
        if (feetParticlesController != null)
        {
            // Unregisters in case the object is destroyed while a knockback still holds the feet
            // particles.
            feetParticlesController.UnregisterFeetParticlesActivator(this);
        }
    }

    private void TimeContext_OnPauseChanged(bool obj)
    {
        // Passes the current pause state to every tween this component has tracked.
        TimeContextUtils.UpdateTweenTracker(TimeContext, tweenTracker);
    }

    public void Knockback(Vector3 force)
    {
        if (!Active)
        {
            return;
        }

        physicsState.RegisterUnstoppableMovement();
        feetParticlesController.RegisterFeetParticlesActivator(this);

        InProgress = true;

        // The states registered above are released after duration seconds, independent of the
        // force's own decay.
        Tween tween = DOVirtual.DelayedCall(duration, () =>
        {
            physicsState.UnRegisterUnstoppableMovement();
            feetParticlesController.UnregisterFeetParticlesActivator(this);
            InProgress = false;
        });
        tweenTracker.Register(tween);

        // Example: force (10,0,0) with resistance 0.25 and multiplier 2 gives (15,0,0). Resistance
        // 1 gives zero force, but the states are still held for the duration.
        characterMovement.AddForce(force * (1f - resistance) * multiplier);
    }

    public void KnockbackToDestination(Vector3 destination, float duration, System.Action onFinished)
    {
        // onFinished is still invoked, so a caller waiting on it continues even when no knockback
        // happens.
        if (!Active || entity.CurrentHealth <= 0)
        {
            onFinished?.Invoke();
            return;
        }

        physicsState.RegisterUnstoppableMovement();
        feetParticlesController.RegisterFeetParticlesActivator(this);

        InProgress = true;

        // Faces from the destination back toward the character. Example: at (0,0,0) moving to
        // (2,0,0), the character faces (-1,0,0), away from its direction of travel.
        characterDirection.FaceDirection(SpaceUtils.OnlyXZ(transform.position - destination).normalized);

        var finished = false;
        // Declared before assignment so the local OnDie function can kill this tween.
        Tween moveTween = null;
        moveTween = transform.DOMove(destination, duration).OnComplete(() =>
        {
            // The flag stops the OnKill handler, which runs after an auto-killed tween completes,
            // from releasing the states a second time.
            finished = true;
            physicsState.UnRegisterUnstoppableMovement();
            feetParticlesController.UnregisterFeetParticlesActivator(this);
            InProgress = false;

            entity.OnDied -= OnDie;

            onFinished?.Invoke();
        }).OnKill(() =>
        {
            if (finished)
            {
                return;
            }
            physicsState.UnRegisterUnstoppableMovement();
            feetParticlesController.UnregisterFeetParticlesActivator(this);
            InProgress = false;
        }).SetEase(Ease.Linear).SetUpdate(true);
        tweenTracker.Register(moveTween);

        entity.OnDied += OnDie;

        void OnDie()
        {
            entity.OnDied -= OnDie;

            // Killing without completing skips OnComplete, so onFinished is not called when the
            // entity dies mid-move. Only the OnKill cleanup runs.
            moveTween.Kill(false);
        }
    }

    public void Toggle(bool on)
    {
        Active = on;
    }
}
