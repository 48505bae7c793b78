/*
 * Dash attack shape: it finds at most one target for a direction, moves the user toward it with an
 * instant dash, and predicts where such a dash would end. Target search first asks the
 * reachable-target detector while the user's rigidbody is briefly turned toward the attack
 * direction. If that finds nothing, it searches a sphere around the end of a simulated no-target
 * dash. Perform dashes to the first given target when the path is clear; otherwise it dashes in
 * the default direction, adds force for any shortfall, and reports player moves to the combat
 * manager. The obstacle destroyer is built in Awake, so obstacle queries need Awake to have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.MovementSystems;
using UnityEngine;
using MibeNo.Utility;

public class DashAttackLogic : MonoBehaviour, IAttackShape, IAttackLifeCycleComponent
{
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;

    [SerializeField] private ReachableTargetDetection reachableTargetDetection;
    [SerializeField] private CharacterDirection characterDirection;
    [SerializeField] private CharacterMovement characterMovement;
    [SerializeField] private InstantDash instantDash;
    [SerializeField] private LayerMask destructibleEnviroLayer;

    [SerializeField] private float minDistanceFromTarget = 1.25f;
    [SerializeField] private float noTargetDashDistance = 1f;
    [SerializeField] private float maxDashDistance = 2f;


    [SerializeField, HideInInspector] private float noReachableTargetFallbackTargetDetectionRange = 2.25f;

    private DashAttackObstacleDestroyer obstaclesDestroyer;

    public float MaxDistance => reachableTargetDetection.MaxDistance;
    public float NoTargetDashDistance => noTargetDashDistance;
    public float MinDistanceFromTarget => minDistanceFromTarget;
    /// <summary>
    /// Exposes maxDashDistance, the cap given to CombatMaths.DashToTargetDestination when a target
    /// exists.
    /// </summary>
    public float PreferredDashDistanceWithTarget => maxDashDistance;
    [field:SerializeField] public GameObject User { get; set; }


    /// <summary>
    /// Resolved through the provider on every access rather than cached.
    /// </summary>
    private CombatManager CombatManager => combatManagerProvider.Result.GetValue();


    private void Awake()
    {
        obstaclesDestroyer = new DashAttackObstacleDestroyer(destructibleEnviroLayer);
    }

    public IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(Vector2 direction)
    {
        // Destructible hits are ignored here so breakable props do not hide a target behind them.
        // The destination call then treats only non-destructible hits as valid, and the destroyer
        // collects what lies between the user and that end point.
        var targetsInLine = GetTargetsInRange(direction, hit => obstaclesDestroyer.IsHitDestructible(hit));
        var attackDestination = GetAttackDestination(targetsInLine, direction, hit => !obstaclesDestroyer.IsHitDestructible(hit));
        return obstaclesDestroyer.GetObstaclesToDestroy(User.transform.position, attackDestination);
    }

    public PerformResult Perform(IReadOnlyList<Entity> targets, Vector2 defaultDirection, Func<RaycastHit, bool> ignoreHit = null, Func<Collider, bool> invalidateTarget = null)
    {
        // Only the first entity is used, so callers must order targets by priority; an empty list
        // leads to the directional dash.
        var bestTarget = targets.FirstOrDefault();
        bool IsPathToTargetClear()
        {
            var dToTarget = bestTarget.transform.position - characterMovement.Position;
            // The clearance check stops 0.5 units short of the target position: a target 3 units
            // away checks 2.5 units of path.
            return characterMovement.IsPathClear(dToTarget.normalized, dToTarget.magnitude - 0.5f);
        }

        var previousPos = characterMovement.Position;
        Vector3 destination;

        if (bestTarget != null && IsPathToTargetClear())
        {
            var destinationT = CombatMaths.DashToTargetDestination(User.transform, bestTarget.transform, minDistanceFromTarget, maxDashDistance);
            destination = destinationT;
            characterMovement.FaceDirection(SpaceUtils.TopDown3DTo2D(bestTarget.transform.position - User.transform.position).normalized);
            instantDash.DashTo(destinationT, ignoreHit);
        }
        else
        {
            var dashResult = DashInDirection(defaultDirection, noTargetDashDistance, ignoreHit);

            // Unlike the target branch, the recorded destination here is where the dash actually
            // stopped, which may fall short of the full distance.
            destination = characterMovement.Position;

            // Force fills the shortfall of a blocked dash. With noTargetDashDistance 1 and 0.4
            // covered, 0.6 remains and the force is 6. The cap of 10 only binds once more than 1
            // unit remains, and a full dash adds zero force.
            float remainingDashDistance = noTargetDashDistance - dashResult.CoveredDistance;
            const float forceToAddMaxValue = 10f;
            characterMovement.AddForce(SpaceUtils.TopDown2DTo3D(defaultDirection) *
                                        Mathf.Min(forceToAddMaxValue, remainingDashDistance * 10f));
        }

        // Only the player's moves are registered, with the position from before the dash and the
        // chosen destination.
        if (User.gameObject == CombatManager.Player.gameObject)
        {
            // Register player position changes for deferred update of movement window snapping points
            CombatManager.RegisterPlayerMovement(new CombatManager.WindowMovement(User.gameObject, previousPos, destination));
        }

        return new PerformResult();
    }

    private InstantDash.DashResult DashInDirection(Vector2 direction, float distance, Func<RaycastHit, bool> ignoreHit = null)
    {
        return instantDash.DashInDirection(SpaceUtils.TopDown2DTo3D(direction), distance, ignoreHit);
    }


    public Vector3 GetAttackDestination(Vector2 defaultDirection, Func<RaycastHit, bool> isHitValid = null)
    {
        // Hits are ignored only when isHitValid exists and returns false; with no predicate, null
        // == false is false and nothing is ignored.
        var targetsInRange = GetTargetsInRange(defaultDirection, hit => isHitValid?.Invoke(hit) == false);
        return GetAttackDestination(targetsInRange, defaultDirection, isHitValid);
    }


    public Vector3 GetAttackDestination(IReadOnlyList<Entity> targets, Vector2 defaultDirection, Func<RaycastHit, bool> isHitValid = null)
    {
        var bestTarget = targets.FirstOrDefault();

        if (bestTarget != null)
        {
            return CombatMaths.DashToTargetDestination(User.transform, bestTarget.transform, minDistanceFromTarget, maxDashDistance);
        }
        else
        {
            return instantDash.GetDashInDirectionDestination(SpaceUtils.TopDown2DTo3D(defaultDirection), noTargetDashDistance, isHitValid);
        }
    }

    public float CalculateTargetPriority(GameObject target, Vector2 attackDirection)
    {
        return reachableTargetDetection.CalculateTargetPriority(target, attackDirection);
    }

    public Entity[] GetTargetsInRange(Vector2 attackDirection, Func<RaycastHit, bool> ignoreHit = null, Func<Collider, bool> invalidateTarget = null)
    {
        // User must have a Rigidbody. Its rotation faces the attack direction only for the
        // detection call and is restored right after, so the detector judges targets as if the
        // user already faced that way.
        var rb = User.GetComponent<Rigidbody>();
        var previousRotation = rb.rotation;
        rb.rotation = Quaternion.LookRotation(SpaceUtils.TopDown2DTo3D(attackDirection));


        var targetCollider = reachableTargetDetection.Detect(attackDirection, collider =>
            {
                var entity = collider.GetComponent<Entity>();
                // Accepts colliders whose Entity has health above zero and that invalidateTarget
                // does not reject; a null invalidateTarget rejects nothing.
                return entity != null && entity.CurrentHealth > 0 && invalidateTarget?.Invoke(collider) != true;
            },
            QueryTriggerInteraction.Ignore, ignoreHit:ignoreHit
        );
        rb.rotation = previousRotation;
        var target = targetCollider == null ? null : targetCollider.GetComponent<Entity>();

        // position after dash is not hittable
        if (target == null)
        {
            // Fallback: simulate the no-target dash without moving, then search for a live target
            // around where it would end.
            var dashDestination = characterMovement.SimulateStraightMotion(SpaceUtils.TopDown2DTo3D(attackDirection), noTargetDashDistance);

            // This sum equals the simulated destination itself.
            Vector3 swipeOrigin = rb.position + (dashDestination.Destination - rb.position);

            // findAdditionalTarget
            target = Physics.OverlapSphere(swipeOrigin, reachableTargetDetection.MaxDistance - noTargetDashDistance,
                    reachableTargetDetection.TargetsLayer)
                .Where(x => x.attachedRigidbody != null)
                .Where(x => !(invalidateTarget?.Invoke(x) ?? false))
                .Select(x => x.attachedRigidbody.GetComponent<Entity>())
                .Where(x => x != null && x.CurrentHealth > 0) // filter objects that are note enemy entities
                .Where(target =>
                {
                    var targetRb = target.GetComponent<Rigidbody>();
                    // The plane's normal is the attack direction and it passes through the dash
                    // end, so a positive distance keeps only targets beyond that end point.
                    return new Plane(SpaceUtils.TopDown2DTo3D(attackDirection), swipeOrigin).GetDistanceToPoint(targetRb.position) > 0;
                }) // only "forward" facing targets
                .Where(target =>
                {
                    var d = target.GetComponent<Rigidbody>().position - characterMovement.Position;
                    // A ground-layer hit on the line from 1.25 units above the user to the target
                    // rules that target out.
                    return !Physics.Raycast(characterMovement.Position + Vector3.up * 1.25f, d.normalized, d.magnitude, reachableTargetDetection.GroundLayer);
                })
                .FirstOrDefault(); // reachable target;
        }

        // At most one entity is returned; finding none gives an empty array, never null.
        return target != null ? new[] { target } : Array.Empty<Entity>();
    }


    public Entity[] GetTargetsInRange(Vector3 attackDirection)
    {
        // Applies no ignore or invalidation filters.
        return GetTargetsInRange(SpaceUtils.TopDown3DTo2D(attackDirection));
    }


    public void OnPerform(IReadOnlyList<Entity> targets)
    {
        // Uses the character's current facing as the default direction, with no hit filters.
        var direction = characterDirection.Direction;
        Perform(targets, SpaceUtils.TopDown3DTo2D(direction));
    }

    /// <summary>
    /// Carries no data; Perform returns a fresh empty instance.
    /// </summary>
    public class PerformResult
    {
    }
}
