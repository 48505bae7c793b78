/*
 * Performs a single-target hitscan shot. Perform starts a timed action and faces the aim
 * direction. It then picks one target from the living registered enemies and the explosive
 * obstacles through the detection shape, notifies the attack components, plays the beat-scheduled
 * sound and spawns a bullet trail. Next it raycasts from the user toward the target to find a
 * blocking destructible or explosive obstacle: an entity is damaged only if nothing blocks, and a
 * gong is reported only if unblocked. The outcome is returned as an AttackResult. The shoot sound
 * is registered with the beat sound scheduler for as long as the component is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Audio;
using MibeNo.Utility;
using UnityEngine;
using Random = UnityEngine.Random;
using static MibeNo.Utility.SpaceUtils;

public class PlayerShootAttack : PlayerAttackBase
{
    [SerializeField] private Flow flow;
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private LayerMask attackLayer;
    [SerializeField] private TargetDetectionAttackShape targetDetectionAttackShape;
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;
    [SerializeField] private ParticleSystem bulletTrailPrefab;
    [SerializeField] private ParticleSystem bulletGroundHitPrefab;
    [SerializeField] private SoundEffect shootSound;
    
    private BulletTrailSpawner bulletTrailSpawner = new BulletTrailSpawner();

    private int flowGainOnKill;
    
    private const bool RegularObstaclesDestructionEnabled = false;
    
    public float EstimatedRange => targetDetectionAttackShape.EstimatedRange;
    
    private CombatManager CombatManager => combatManagerProvider.Result.GetValue();
    protected override AttackType AttackType => AttackType.Shoot;
    
    /// <summary>
    /// Boss balance damage here uses the hit's regular Damage rather than its BalanceDamage.
    /// </summary>
    protected override int BossBalanceDamage => attackHit.Damage;

    public float CalculateTargetPriority(GameObject target, Vector2 attackDirection)
    {
        return targetDetectionAttackShape.CalculateTargetPriority(target, attackDirection);
    }

    private void Start()
    {
        RhythmContext.BeatSoundsScheduler.RegisterSound(shootSound, this);
    }

    /// <summary>
    /// On the first enable, OnEnable runs before Start, so the null check skips registration if
    /// RhythmContext is not yet available and Start registers it instead. Later re-enables register
    /// again after OnDisable has unregistered the sound.
    /// </summary>
    private void OnEnable()
    {
        if (RhythmContext != null)
            RhythmContext.BeatSoundsScheduler.RegisterSound(shootSound, this);
    }

    private void OnDisable()
    {
        RhythmContext.BeatSoundsScheduler.UnregisterSound(shootSound, this);
    }
    
    public AttackResult Perform(Vector2 direction, TimedEvent timedEvent, Action onFinished, bool dealDamage = true, TimedEvent endTimedEvent = null)
    {
        // Unlike the kick, this has no explicit duration override. The length is the time to
        // endTimedEvent's target, or else the time to the beat after the closest one.
        var duration = endTimedEvent != null 
                            ? (float)(endTimedEvent.TimeRange.TargetTime - RhythmContext.TimeContext.PreciseTime) 
                            : RhythmContext.BeatSystem.GetTimeToBeat(RhythmContext.BeatSystem.GetClosestBeat() + 1);
        
        actionTimeState.StartProgress(duration, 0,() =>
        {
            onFinished += OnFinished;
            onFinished?.Invoke();
        });

        // A zero aim direction falls back to the character's current facing, so the shot still has
        // a direction for detection and the trail.
        if (direction == Vector2.zero)
            direction = characterDirection.Direction.TopDown3DTo2D();
        characterDirection.FaceDirection(direction.TopDown2DTo3D());

        // Candidates are enemies with health above zero plus the explosive obstacles. ToArray
        // materializes the lazy query once before it is passed in.
        var entityTargets = CombatManager
                            .RegisteredEnemies
                            .Where(x => x.Entity.CurrentHealth > 0)
                            .Select(x => x.gameObject)
                            .Concat(CombatManager.ExplosiveObstacles);

        var target = targetDetectionAttackShape.GetTarget(direction.TopDown2DTo3D(),
            entityTargets.ToArray());
        // Both lookups stay null when no target was found. The later branches pick the Entity case
        // first, then the Gong case, then any other target.
        var rootEntity =
            target == null ? null : target.GetComponent<Entity>();
        var rootGong =
            target == null
                ? null
                : target.GetComponent<Gong>();

        // Components get a one-element array whenever a target exists. That element is null if the
        // target carries no Entity.
        foreach (var component in attackComponents)
            component.OnPerform(target != null ? new Entity[] { rootEntity } : new Entity[0]);
        
        RhythmContext.BeatSoundsScheduler.PlaySound(timedEvent, shootSound, this);
        
        // The muzzle point is 1.35 above the user's pivot and 0.25 along the aim direction.
        var fromPosition = user.transform.position + Vector3.up * 1.35f + direction.TopDown2DTo3D() * 0.25f;
        
        if (target != null)
        {
            // The trail aims 1.25 above the target's pivot. With no target, the ground layer is
            // used to find where the bullet lands.
            var toPosition = target.transform.position + Vector3.up * 1.25f;
            bulletTrailSpawner.SpawnTrail(bulletTrailPrefab, fromPosition, toPosition, 1, user.transform.parent);
        }
        else
        {
            bulletTrailSpawner.SpawnBulletTrailNoTarget(bulletTrailPrefab, bulletGroundHitPrefab, fromPosition, direction, 1, user.transform.parent, groundLayer);
        }

        AttackResult attackResult;
        if (rootEntity != null)
        {
            // The obstacle ray follows the direction to the target, not the aim direction. If it
            // finds anything, the entity takes no damage and the result reports the obstacle
            // instead.
            var directionToTarget = (target.transform.position - user.transform.position).normalized;
            GetObstacleInPath(directionToTarget.TopDown3DTo2D(), out var obstacle, out var explosiveObstacle);

            if (obstacle != null || explosiveObstacle != null)
                attackResult = new AttackResult(this, Array.Empty<TargetHit>(), Array.Empty<Entity>(), obstacle,
                    explosiveObstacle, rootGong);
            else
            {
                TargetProcessResult result = ProcessTarget(rootEntity, dealDamage);
                // Flow is only gained when the single processed hit killed the target and a
                // nonzero gain is configured.
                if (result.Hit != null && result.Hit.Killed)
                {
                    if (flowGainOnKill != 0)
                        flow.ScheduleFlowGain(flowGainOnKill);
                }

                // ExecutedTargets holds the entity only when ProcessTarget reported it executed.
                // The obstacle and gong slots stay null in this branch.
                attackResult = new AttackResult(this, 
                    result.Hit != null ? new[] { result.Hit } : Array.Empty<TargetHit>(), 
                    result.Executed ? new[] { rootEntity } : Array.Empty<Entity>(), 
                    null, 
                    null,
                    null);
            }
        }
        else if (rootGong != null)
        {
            var directionToTarget = (target.transform.position - user.transform.position).normalized;
            // The 2D direction is normalized again after flattening, because dropping the vertical
            // part can shorten the unit vector.
            GetObstacleInPath(directionToTarget.TopDown3DTo2D().normalized, out var obstacle, out var explosiveObstacle);
            var isObstacle = obstacle != null || explosiveObstacle != null;
            // The gong is only reported if the ray to it meets no obstacle first.
            attackResult = new AttackResult(this, Array.Empty<TargetHit>(), Array.Empty<Entity>(), obstacle, explosiveObstacle, isObstacle ? null : rootGong);
        }
        else if (target != null)
        {
            // A target with neither an Entity nor a Gong is never damaged here. The result carries
            // only what the ray meets first.
            var directionToTarget = (target.transform.position - user.transform.position).normalized;
            
            GetObstacleInPath(directionToTarget.TopDown3DTo2D().normalized, out var obstacle, out var explosiveObstacle);
            attackResult = new AttackResult(this, Array.Empty<TargetHit>(), Array.Empty<Entity>(), obstacle, explosiveObstacle, rootGong);
        }
        else
        {
            // With no target, the ray follows the aim direction, so a shot into empty space can
            // still report an obstacle.
            GetObstacleInPath(direction, out var obstacle1, out var explosiveObstacle1);
            attackResult = new AttackResult(this, Array.Empty<TargetHit>(), Array.Empty<Entity>(), obstacle1, explosiveObstacle1, rootGong);
        }

        OnPerform?.Invoke();
        return attackResult;
    }

    public void SetFlowGainOnKill(int flowGainOnKill)
    {
        this.flowGainOnKill = flowGainOnKill;
    }

    /// <summary>
    /// An immutable summary of one shot. Every branch of Perform passes empty arrays rather than
    /// null for the two lists.
    /// </summary>
    public class AttackResult
    {
        public IAttackBase Attack { get; }
        public IReadOnlyList<TargetHit> TargetHits { get; }
        public IReadOnlyList<Entity> ExecutedTargets { get; }
        public DestructibleBehaviour HitObstacle { get; }
        public ExplosiveBehaviour HitExplosiveObstacle { get; }
        
        public Gong Gong { get; }

        public AttackResult(IAttackBase attack, IReadOnlyList<TargetHit> targetHits,
            IReadOnlyList<Entity> executedTargets, DestructibleBehaviour hitObstacle,
            ExplosiveBehaviour hitExplosiveObstacle, Gong gong)
        {
            Attack = attack;
            TargetHits = targetHits;
            ExecutedTargets = executedTargets;
            HitObstacle = hitObstacle;
            HitExplosiveObstacle = hitExplosiveObstacle;
            Gong = gong;
        }
    }
    
    /// <summary>
    /// Casts a ray up to 30 units from 1.25 above the user against the ground and attack layers,
    /// with triggers included. Hits without an attached rigidbody are dropped. A hit is kept when
    /// its rigidbody has a non-trigger Entity, an ExplosiveBehaviour or a DestructibleBehaviour,
    /// and kept hits are sorted by distance.
    /// </summary>
    private void GetObstacleInPath(Vector2 direction, out DestructibleBehaviour hitObstacle, out ExplosiveBehaviour hitExplosiveObstacle)
    {
        hitObstacle = null;
        hitExplosiveObstacle = null;
        var offset = Vector3.up * 1.25f;
        var fromPosition = user.transform.position + offset;
        var hits = Physics.RaycastAll(fromPosition, direction.TopDown2DTo3D(), 
            30, groundLayer | attackLayer, QueryTriggerInteraction.Collide);
        var rigidbodies = hits
            .Where(x => x.collider.attachedRigidbody != null)
            .Where(x => (x.collider.attachedRigidbody.GetComponent<Entity>() != null && !x.collider.isTrigger)
                        || x.collider.attachedRigidbody.GetComponent<ExplosiveBehaviour>() != null
                        || x.collider.attachedRigidbody.GetComponent<DestructibleBehaviour>() != null)
            .OrderBy(x => x.distance)
            .Select(x => x.rigidbody)
            .ToArray();
        
        // A ray misses colliders its origin starts inside, so a zero-radius sphere at the origin
        // collects those. They are placed ahead of the ray hits and win over them.
        var overlaps = Physics.OverlapSphere(fromPosition, 0, groundLayer | attackLayer,
            QueryTriggerInteraction.Collide);
        rigidbodies = overlaps
            .Where(x => x.attachedRigidbody != null)
            .Where(x => (x.attachedRigidbody.GetComponent<Entity>() != null && !x.isTrigger)
                        || x.attachedRigidbody.GetComponent<ExplosiveBehaviour>() != null
                        || x.attachedRigidbody.GetComponent<DestructibleBehaviour>() != null)
            .Select(x => x.attachedRigidbody)
            .Concat(rigidbodies).ToArray();

        // If the first candidate has an ExplosiveBehaviour, that is returned. If it is a
        // destructible, an explosive is searched for among its RootObject's children. If it is
        // only an entity, both outputs stay null.
        var result = rigidbodies.FirstOrDefault();
        if (result != null)
        {
            hitExplosiveObstacle = result.GetComponent<ExplosiveBehaviour>();
            if (hitExplosiveObstacle != null) 
                return;
            
            var destructible = result.GetComponent<DestructibleBehaviour>();
            if (destructible != null)
            {
                hitExplosiveObstacle = destructible.RootObject.GetComponentInChildren<ExplosiveBehaviour>();
            }
        }
    }
}
