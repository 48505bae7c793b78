using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Audio;
using MibeNo.Utility;
using UnityEngine;

/// <summary>
/// One grenade, from the throw to the blast. Thrown on a beat, it flies in an arc and lands on the
/// next beat, lies armed with its blast area shown, and explodes when the window of the beat
/// explosionDelay beats after the throw closes. Until then it is registered with the fight, which
/// asks it each window which enemies the blast catches and whether the player stood in it at the
/// start and at the end of the window's movement.
/// While it lies armed the player can throw it back: it then leaves the fight's grenades, flies to
/// where it was thrown and explodes there at once, into the enemies around that point.
/// </summary>
public class GrenadeThrowRoutine : MonoBehaviour, IThrowable
{
    [SerializeField] private float arcHeight = 3f;
    [SerializeField] private float explosionRadius = 2.5f;
    [SerializeField] private int pickPriority = 10;

    [Header("Throw back")]
    [SerializeField] private float throwBackSpeed = 30f;
    [SerializeField] private float throwBackArcHeight = 0.5f;
    [SerializeField] private float throwInDirectionRange = 8f;
    [SerializeField] private LayerMask throwHitLayers;

    [Header("Effects")]
    [SerializeField] private GameObject explosionAreaIndicator;
    [SerializeField] private GameObject highlight;
    [SerializeField] private ParticleSystem explosionParticlesPrefab;
    [SerializeField] private SoundEffect startSound;
    [SerializeField] private SoundEffect explosionSound;

    private CombatManager combatManager;
    private RythmContext rhythmContext;
    private GrenadeState state = GrenadeState.Idle;
    private int explosionBeat;
    private bool playExplosionSound;

    private bool flying;
    private Vector3 flightStart;
    private Vector3 flightEnd;
    private Transform flightTarget;
    private Vector3 flightTargetOffset;
    private double flightStartTime;
    private double flightEndTime;
    private float flightArcHeight;
    private Action onFlightEnd;

    /// <summary>
    /// Raised when a thrown-back grenade explodes with enemies in its blast; the killed ones are
    /// listed.
    /// </summary>
    public event Action<ExplodeIntoEnemiesResult> OnExplodedIntoEnemies;

    /// <summary>
    /// Where the grenade lands and explodes.
    /// </summary>
    public Vector3 TargetPosition { get; private set; }

    public Transform Transform => transform;

    public int PickPriority => pickPriority;

    private enum GrenadeState
    {
        Idle,
        Flying,
        Armed,
        ThrownBack,
        Exploded
    }

    private void Awake()
    {
        explosionAreaIndicator.SetActive(false);
        highlight.SetActive(false);
    }

    private void Update()
    {
        if (!flying)
        {
            return;
        }

        double now = rhythmContext.TimeContext.TimeAtFrameStart;
        float progress = flightEndTime > flightStartTime
            ? Mathf.Clamp01((float)((now - flightStartTime) / (flightEndTime - flightStartTime)))
            : 1f;

        // A homing flight follows its target while the target exists, then keeps its last place.
        if (flightTarget != null)
        {
            flightEnd = flightTarget.position + flightTargetOffset;
        }

        // A parabola over the straight line: zero height at both ends, arc height halfway.
        transform.position = Vector3.Lerp(flightStart, flightEnd, progress) + Vector3.up * (4f * flightArcHeight * progress * (1f - progress));

        if (progress >= 1f)
        {
            flying = false;
            Action arrived = onFlightEnd;
            onFlightEnd = null;
            arrived?.Invoke();
        }
    }

    private void OnDestroy()
    {
        if (combatManager != null && combatManager.GrenadeThrowRoutines.Contains(this))
        {
            combatManager.UnregisterGrenadeThrowRoutine(this);
        }
    }

    /// <summary>
    /// Throws the grenade from startPosition at targetPosition. timedEvent is the beat of the throw:
    /// the grenade lands on the next queued beat and explodes when the window of the beat
    /// explosionDelay beats later closes. With playExplosionSound false the blast is silent, for
    /// grenades that land together with one that plays it.
    /// </summary>
    public void PerformThrow(CombatManager combatManager, RythmContext rhythmContext, Vector3 startPosition, Vector3 targetPosition, double throwTime, TimedEvent timedEvent, int explosionDelay, bool playExplosionSound = true)
    {
        this.combatManager = combatManager;
        this.rhythmContext = rhythmContext;
        this.playExplosionSound = playExplosionSound;

        TargetPosition = targetPosition;
        explosionBeat = timedEvent.Beat + explosionDelay;
        state = GrenadeState.Flying;

        // The thrown beat may already have left the queue, so the landing beat is the first queued
        // one after it; with none queued the flight lasts one beat.
        TimedEvent landingEvent = rhythmContext.TimedEventsQueue.TimedEvents
            .Where(x => x.TimeRange.TargetTime > timedEvent.TimeRange.TargetTime)
            .OrderBy(x => x.TimeRange.TargetTime)
            .FirstOrDefault();
        double landingTime = landingEvent != null
            ? landingEvent.TimeRange.TargetTime
            : timedEvent.TimeRange.TargetTime + rhythmContext.BeatSystem.SecondsPerBeat;

        StartFlight(startPosition, targetPosition, null, throwTime, Math.Max(landingTime, throwTime), arcHeight, OnLanded);

        combatManager.RegisterGrenadeThrowRoutine(this);
    }

    /// <summary>
    /// Plays the throw sound at an audio-clock time, so it can be lined up with a beat before the
    /// grenades are spawned; it needs no thrown grenade.
    /// </summary>
    public void ScheduleStartSound(double dspTime)
    {
        startSound.PlayScheduled(dspTime);
    }

    /// <summary>
    /// The living, non-player fighters of the fight the blast catches when timedEvent is the
    /// explosion beat; empty on any other beat.
    /// </summary>
    public IReadOnlyList<EnemyController> GetStateEnemyCasualties(TimedEvent timedEvent)
    {
        if (!IsPending() || timedEvent.Beat < explosionBeat)
        {
            return Array.Empty<EnemyController>();
        }

        return GetEnemiesInBlast(TargetPosition);
    }

    /// <summary>
    /// Advances the grenade by one closed window. On the explosion beat it explodes and reports
    /// whether the player was in the blast at the start and at the end of the window's movement;
    /// it is then finished and removes itself.
    /// </summary>
    public StateUpdateResult UpdateState(TimedEvent timedEvent)
    {
        if (!IsPending())
        {
            return new StateUpdateResult(false, false, true);
        }

        if (timedEvent.Beat < explosionBeat)
        {
            return new StateUpdateResult(false, false, false);
        }

        Vector3 playerStart = combatManager.RegisteredPlayerMovement?.StartPosition ?? combatManager.Player.transform.position;
        Vector3 playerEnd = combatManager.RegisteredPlayerMovement?.EndPosition ?? combatManager.Player.transform.position;

        bool startedInExplosion = IsInBlast(playerStart, TargetPosition);
        bool endedInExplosion = IsInBlast(playerEnd, TargetPosition);

        flying = false;
        onFlightEnd = null;
        PlayExplosion(TargetPosition);

        return new StateUpdateResult(startedInExplosion, endedInExplosion, true);
    }

    public bool IsActive()
    {
        return state == GrenadeState.Armed;
    }

    public IThrowable.ThrowAtEnemyResult ThrowAtEnemy(Vector3 startPos, EnemyController targetEnemy, float? critMultiplier)
    {
        BeginThrowBack();

        bool wasOffBalance = targetEnemy.Balance.OffBalance;
        IReadOnlyList<EnemyController> killed = ExplodeIntoEnemies(targetEnemy.transform.position, critMultiplier, targetEnemy);
        bool stunned = !wasOffBalance && targetEnemy.Balance.OffBalance;

        StartThrowBackFlight(startPos, targetEnemy.transform.position, targetEnemy.transform);

        return new IThrowable.ThrowAtEnemyResult(stunned, killed.Count > 0);
    }

    /// <summary>
    /// The gong itself is rung by the window manager; the grenade flies to it and explodes there.
    /// </summary>
    public void ThrowAtGong(Vector3 startPos, Gong gong)
    {
        BeginThrowBack();

        ExplodeIntoEnemies(gong.transform.position, null, null);

        StartThrowBackFlight(startPos, gong.transform.position, gong.transform);
    }

    /// <summary>
    /// The grenade flies along direction until the first thing in its path, or its range, and
    /// explodes there.
    /// </summary>
    public IThrowable.ThrowInDirectionResult ThrowInDirection(Vector3 startPos, Vector3 direction)
    {
        BeginThrowBack();

        Vector3 flatDirection = direction.OnlyXZ().normalized;
        Vector3 endPoint = startPos + flatDirection * throwInDirectionRange;

        RaycastHit[] hits = Physics.RaycastAll(startPos, flatDirection, throwInDirectionRange, throwHitLayers, QueryTriggerInteraction.Ignore);
        if (hits.Length > 0)
        {
            endPoint = hits.OrderBy(x => x.distance).First().point;
        }

        IReadOnlyList<EnemyController> killed = ExplodeIntoEnemies(endPoint, null, null);

        StartThrowBackFlight(startPos, endPoint, null);

        return new IThrowable.ThrowInDirectionResult(killed.Count > 0);
    }

    public void SetHighlighted(bool highlighted)
    {
        highlight.SetActive(highlighted);
    }

    private bool IsPending()
    {
        return state == GrenadeState.Flying || state == GrenadeState.Armed;
    }

    private void OnLanded()
    {
        state = GrenadeState.Armed;
        transform.position = TargetPosition;
        explosionAreaIndicator.SetActive(true);
    }

    /// <summary>
    /// The grenade stops being one of the fight's pending grenades: its blast is settled at the
    /// throw, not on its explosion beat, and it is heard whatever its group.
    /// </summary>
    private void BeginThrowBack()
    {
        state = GrenadeState.ThrownBack;
        playExplosionSound = true;
        explosionAreaIndicator.SetActive(false);
        highlight.SetActive(false);

        if (combatManager.GrenadeThrowRoutines.Contains(this))
        {
            combatManager.UnregisterGrenadeThrowRoutine(this);
        }
    }

    private void StartThrowBackFlight(Vector3 startPos, Vector3 endPoint, Transform target)
    {
        double now = rhythmContext.TimeContext.TimeAtFrameStart;
        double duration = Vector3.Distance(startPos, endPoint) / throwBackSpeed;

        StartFlight(startPos, endPoint, target, now, now + duration, throwBackArcHeight, () => PlayExplosion(flightEnd));
    }

    private void StartFlight(Vector3 start, Vector3 end, Transform target, double startTime, double endTime, float height, Action onEnd)
    {
        flightStart = start;
        flightEnd = end;
        flightTarget = target;
        flightTargetOffset = target != null ? end - target.position : Vector3.zero;
        flightStartTime = startTime;
        flightEndTime = endTime;
        flightArcHeight = height;
        onFlightEnd = onEnd;
        flying = true;

        transform.position = start;
    }

    /// <summary>
    /// Settles a thrown-back blast at center: bosses lose balance, other enemies take health
    /// damage. targetEnemy, when given, is always caught. Returns the enemies it killed.
    /// </summary>
    private IReadOnlyList<EnemyController> ExplodeIntoEnemies(Vector3 center, float? critMultiplier, EnemyController targetEnemy)
    {
        GameConfig gameConfig = GameManager.Instance.GameConfig;

        List<EnemyController> caught = GetEnemiesInBlast(center).ToList();
        if (targetEnemy != null && targetEnemy.Entity.CurrentHealth > 0 && !caught.Contains(targetEnemy))
        {
            caught.Add(targetEnemy);
        }

        List<EnemyController> killed = new List<EnemyController>();
        foreach (EnemyController enemy in caught)
        {
            if (enemy.AI.IsBoss)
            {
                enemy.Balance.Decrease(gameConfig.GrenadeThrowBossBalanceDamage, critMultiplier);
                continue;
            }

            Vector2 hitDirection = (enemy.transform.position - center).TopDown3DTo2D().normalized;
            if (enemy.Entity.DealDamage(gameConfig.GrenadeDamageToEnemies, hitDirection).Killed)
            {
                killed.Add(enemy);
            }
        }

        if (caught.Count > 0)
        {
            OnExplodedIntoEnemies?.Invoke(new ExplodeIntoEnemiesResult(killed));
        }

        return killed;
    }

    private IReadOnlyList<EnemyController> GetEnemiesInBlast(Vector3 center)
    {
        return combatManager.RegisteredEnemies
            .Where(x => x.Entity.CurrentHealth > 0)
            .Where(x => IsInBlast(x.transform.position, center))
            .ToList();
    }

    /// <summary>
    /// Measured on the ground plane.
    /// </summary>
    private bool IsInBlast(Vector3 position, Vector3 center)
    {
        return Vector2.Distance(position.TopDown3DTo2D(), center.TopDown3DTo2D()) <= explosionRadius;
    }

    private void PlayExplosion(Vector3 position)
    {
        state = GrenadeState.Exploded;
        explosionAreaIndicator.SetActive(false);

        ParticleSystem particles = Instantiate(explosionParticlesPrefab, position, Quaternion.LookRotation(Vector3.up));
        particles.SetStopAction(ParticleSystemStopAction.Destroy);
        particles.Play();

        if (playExplosionSound)
        {
            explosionSound.Play();
        }

        Destroy(gameObject);
    }

    public class StateUpdateResult
    {
        public bool StartedInExplosion { get; }
        public bool EndedInExplosion { get; }
        public bool Finished { get; }

        public StateUpdateResult(bool startedInExplosion, bool endedInExplosion, bool finished)
        {
            StartedInExplosion = startedInExplosion;
            EndedInExplosion = endedInExplosion;
            Finished = finished;
        }
    }

    public class ExplodeIntoEnemiesResult
    {
        public readonly IReadOnlyList<EnemyController> killedEnemies;

        public ExplodeIntoEnemiesResult(IReadOnlyList<EnemyController> killedEnemies)
        {
            this.killedEnemies = killedEnemies;
        }
    }
}
