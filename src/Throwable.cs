using System;
using System.Linq;
using MibeNo.Audio;
using MibeNo.Utility;
using UnityEngine;

/// <summary>
/// An object lying in the arena that the player can throw: dropped by enemies and broken
/// obstacles, it falls to the ground and waits there. Thrown at an enemy, it costs the enemy
/// balance (which may stun it) and deals its damage; thrown at a gong it only flies there; thrown
/// in a direction it hits the first thing in its path, or falls down again at the end of its range.
/// The blow is settled at the throw, on the beat; the object then flies to the point over the
/// following frames and breaks on arrival.
/// </summary>
public class Throwable : MonoBehaviour, IThrowable
{
    /// <summary>
    /// The engine's default gravity.
    /// </summary>
    private static readonly Vector3 Gravity = new Vector3(0f, -9.81f, 0f);

    /// <summary>
    /// A dropped object that falls this far below where it was dropped without finding ground has
    /// left the arena and is removed.
    /// </summary>
    private const float FallOutOfWorldDepth = 50f;

    [SerializeField] private int pickPriority;
    [SerializeField] private int damage = 1;
    [SerializeField] private float flightSpeed = 40f;
    [SerializeField] private float throwInDirectionRange = 12f;
    [SerializeField] private float hitRadius = 0.5f;
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private LayerMask hitLayers;

    [Header("Effects")]
    [SerializeField] private GameObject highlight;
    [SerializeField] private DefaultThrowableFlightParticlesController flightParticlesController;
    [SerializeField] private ParticleSystem hitParticlesPrefab;
    [SerializeField] private SoundEffect hitSound;

    private ThrowableState state = ThrowableState.Resting;

    private Vector3 dropVelocity;
    private float dropStartHeight;

    private Vector3 flightEnd;
    private Transform flightTarget;
    private Vector3 flightTargetOffset;
    private Action onFlightEnd;
    private ThrowableFlightParticles flightParticles;

    public Transform Transform => transform;

    public int PickPriority => pickPriority;

    private enum ThrowableState
    {
        Resting,
        Dropping,
        Flying,
        Spent
    }

    private void Awake()
    {
        highlight.SetActive(false);
    }

    private void Update()
    {
        if (state == ThrowableState.Dropping)
        {
            UpdateDrop(Time.deltaTime);
        }
        else if (state == ThrowableState.Flying)
        {
            UpdateFlight(Time.deltaTime);
        }
    }

    /// <summary>
    /// Lets the object fall from startPosition with velocity, under gravity, until the ground stops
    /// it.
    /// </summary>
    public void Drop(Vector3 startPosition, Vector3 velocity)
    {
        transform.position = startPosition;
        dropVelocity = velocity;
        dropStartHeight = startPosition.y;
        state = ThrowableState.Dropping;
    }

    public bool IsActive()
    {
        return state == ThrowableState.Resting || state == ThrowableState.Dropping;
    }

    public IThrowable.ThrowAtEnemyResult ThrowAtEnemy(Vector3 startPos, EnemyController targetEnemy, float? critMultiplier)
    {
        var hitResult = HitEnemy(targetEnemy, startPos, critMultiplier);

        StartFlight(startPos, targetEnemy.transform.position + Vector3.up * 1.25f, targetEnemy.transform, Break);

        return new IThrowable.ThrowAtEnemyResult(hitResult.Stunned, hitResult.Killed);
    }

    /// <summary>
    /// The gong itself is rung by the window manager; the object only flies to it and breaks.
    /// </summary>
    public void ThrowAtGong(Vector3 startPos, Gong gong)
    {
        StartFlight(startPos, gong.transform.position, gong.transform, Break);
    }

    /// <summary>
    /// The path is probed as a shot probes it: the nearest enemy, ground or obstacle hit within range
    /// stops the object. An enemy there is hit as by a throw at it.
    /// </summary>
    public IThrowable.ThrowInDirectionResult ThrowInDirection(Vector3 startPos, Vector3 direction)
    {
        Vector3 flatDirection = direction.OnlyXZ().normalized;

        RaycastHit[] hits = Physics.SphereCastAll(startPos, hitRadius, flatDirection, throwInDirectionRange, groundLayer | hitLayers, QueryTriggerInteraction.Ignore)
            .Where(x => x.collider != null)
            .OrderBy(x => x.distance)
            .ToArray();

        if (hits.Length == 0)
        {
            // Nothing in the way: at the end of its range the object falls, keeping a little of
            // its speed, and can be picked up again.
            Vector3 rangeEnd = startPos + flatDirection * throwInDirectionRange;
            StartFlight(startPos, rangeEnd, null, () => Drop(rangeEnd, flatDirection * (flightSpeed * 0.1f)));
            return new IThrowable.ThrowInDirectionResult(false);
        }

        RaycastHit hit = hits[0];
        Rigidbody hitBody = hit.collider.attachedRigidbody;
        EnemyController enemy = hitBody != null ? hitBody.GetComponent<EnemyController>() : hit.collider.GetComponentInParent<EnemyController>();

        bool killed = false;
        if (enemy != null && enemy.Entity.CurrentHealth > 0)
        {
            killed = HitEnemy(enemy, startPos, null).Killed;
        }

        StartFlight(startPos, hit.point, null, Break);

        return new IThrowable.ThrowInDirectionResult(killed);
    }

    public void SetHighlighted(bool highlighted)
    {
        highlight.SetActive(highlighted);
    }

    /// <summary>
    /// Bosses lose the boss balance damage of a throw; other enemies the default one, and take the
    /// object's damage. Stunned tells whether the throw put the enemy off balance.
    /// </summary>
    private (bool Stunned, bool Killed) HitEnemy(EnemyController enemy, Vector3 fromPosition, float? critMultiplier)
    {
        GameConfig gameConfig = GameManager.Instance.GameConfig;
        bool boss = enemy.AI.IsBoss;

        bool wasOffBalance = enemy.Balance.OffBalance;
        enemy.Balance.Decrease(boss ? gameConfig.ThrowBossBalanceDamage : gameConfig.ThrowDefaultStaminaDamage, critMultiplier);
        bool stunned = !wasOffBalance && enemy.Balance.OffBalance;

        bool killed = false;
        if (!boss && damage > 0 && enemy.Entity.CurrentHealth > 0)
        {
            Vector2 hitDirection = (enemy.transform.position - fromPosition).TopDown3DTo2D().normalized;
            killed = enemy.Entity.DealDamage(damage, hitDirection).Killed;
        }

        return (stunned, killed);
    }

    private void StartFlight(Vector3 startPos, Vector3 end, Transform target, Action onEnd)
    {
        state = ThrowableState.Flying;
        highlight.SetActive(false);

        transform.position = startPos;
        flightEnd = end;
        flightTarget = target;
        flightTargetOffset = target != null ? end - target.position : Vector3.zero;
        onFlightEnd = onEnd;

        Vector3 direction = (end - startPos).normalized;
        if (direction == Vector3.zero)
        {
            direction = Vector3.forward;
        }

        flightParticles?.Detach();
        flightParticles = flightParticlesController.SpawnAndAttach(transform, direction);
        flightParticles.SimulateCorrection(direction, flightSpeed);
        flightParticles.ParticleSystem.Play();
    }

    private void UpdateFlight(float deltaTime)
    {
        // A homing flight follows its target while the target exists, then keeps its last place.
        if (flightTarget != null)
        {
            flightEnd = flightTarget.position + flightTargetOffset;
        }

        transform.position = Vector3.MoveTowards(transform.position, flightEnd, flightSpeed * deltaTime);

        if ((flightEnd - transform.position).sqrMagnitude > 0.0001f)
        {
            return;
        }

        flightParticles?.Detach();
        flightParticles = null;

        Action arrived = onFlightEnd;
        onFlightEnd = null;
        arrived?.Invoke();
    }

    private void UpdateDrop(float deltaTime)
    {
        Vector3 previous = transform.position;
        dropVelocity += Gravity * deltaTime;
        Vector3 step = dropVelocity * deltaTime;

        // The step is swept against the ground, so a fast fall cannot pass through it.
        if (step != Vector3.zero
            && Physics.Raycast(previous, step.normalized, out RaycastHit hit, step.magnitude, groundLayer, QueryTriggerInteraction.Ignore))
        {
            transform.position = hit.point;
            dropVelocity = Vector3.zero;
            state = ThrowableState.Resting;
            return;
        }

        transform.position = previous + step;

        if (transform.position.y < dropStartHeight - FallOutOfWorldDepth)
        {
            state = ThrowableState.Spent;
            Destroy(gameObject);
        }
    }

    private void Break()
    {
        state = ThrowableState.Spent;

        ParticleSystem particles = Instantiate(hitParticlesPrefab, transform.position, Quaternion.identity);
        particles.SetStopAction(ParticleSystemStopAction.Destroy);
        particles.Play();

        hitSound.Play();

        Destroy(gameObject);
    }
}
