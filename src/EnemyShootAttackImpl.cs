/*
 * Performs an enemy shot: it picks the first target the attack shape finds in the aim direction,
 * then checks the line for a closer destructible or explosive obstacle. A blocked shot, or a shot
 * with no target, returns the obstacle pair and no target hits. An unblocked shot notifies the
 * attack components and applies the hit through AttackHit. Perform computes all of this before
 * starting the attack's timing and raising OnPerform.
 */
using System.Linq;
using MibeNo.Utility;
using UnityEngine;

public class EnemyShootAttackImpl : Attack
{
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private LayerMask attackLayer;

    public EnemyShootAttack.AttackResult Perform(Vector2 direction, TimedEvent timedEvent, System.Action onFinished)
    {
        var results = PerformRaw(direction, timedEvent);
        
        StartTiming(onFinished);
        
        OnPerform?.Invoke();

        return results;
    }

    private EnemyShootAttack.AttackResult PerformRaw(Vector2 direction, TimedEvent timedEvent)
    {
        // A zero direction falls back to the character's current facing.
        if (direction == Vector2.zero)
        {
            direction = SpaceUtils.TopDown3DTo2D(this.characterMovement.Direction);
        }

        this.characterMovement.FaceDirection(direction);

        var enemies = this.AttackShape.GetTargetsInRange(SpaceUtils.TopDown2DTo3D(direction));
        var enemy = enemies.FirstOrDefault();

        if (enemy != null)
        {
            var attackDirection = (enemy.transform.position - user.transform.position).normalized;
            // With a target, the obstacle line runs toward the target's position rather than along
            // the aim direction.
            GetObstacleInPath(SpaceUtils.TopDown3DTo2D(attackDirection), out DestructibleBehaviour hitObstacle, out ExplosiveBehaviour hitExplosiveObstacle);

            if (hitObstacle != null || hitExplosiveObstacle != null)
            {
                return new EnemyShootAttack.AttackResult(System.Array.Empty<TargetHit>(), hitObstacle, hitExplosiveObstacle, true);
            }
            else
            {
                var enemiesToHit = new[] { enemy };
                // Components see the single target before damage is applied.
                foreach (var attackComponent in this.attackComponents)
                {
                    attackComponent.OnPerform(enemiesToHit);
                }
                var attackHits = AttackHit.PerformAttack(enemiesToHit, timedEvent, null);
                return new EnemyShootAttack.AttackResult(attackHits.TargetHits, null, null, attackHits.DealDamage);
            }
        }
        else
        {
            // Without a target, the shot still reports any obstacle along the aim direction.
            GetObstacleInPath(direction, out DestructibleBehaviour hitObstacle, out ExplosiveBehaviour hitExplosiveObstacle);
            return new EnemyShootAttack.AttackResult(System.Array.Empty<TargetHit>(), hitObstacle, hitExplosiveObstacle, true);
        }
    }

    private void GetObstacleInPath(Vector2 direction, out DestructibleBehaviour hitObstacle, out ExplosiveBehaviour hitExplosiveObstacle)
    {
        hitObstacle = null;
        hitExplosiveObstacle = null;


        Vector3 origin = user.transform.position + Vector3.up * 1.25f;
        // RaycastAll returns hits in no set order, hence the sort by distance. The ray starts 1.25
        // units up, reaches 30 units, and includes trigger colliders.
        var targetsInRaycast = Physics.RaycastAll(origin, SpaceUtils.TopDown2DTo3D(direction), 30f,
                                                  groundLayer.value | attackLayer.value, QueryTriggerInteraction.Collide)
                                                    .Where(x => IsObstacleToRaycast(x.collider))
                                                    .OrderBy(x => x.distance)
                                                    .Select(x => x.rigidbody)
                                                    .ToArray();

        // Also get any targets close to us, but outside of raycasts range
        targetsInRaycast = Physics.OverlapSphere(origin, 0f, groundLayer.value | attackLayer.value, QueryTriggerInteraction.Collide)
                                    .Where(x => IsObstacleToRaycast(x))
                                    .Select(x => x.attachedRigidbody)
                                    .Concat(targetsInRaycast)
                                    .ToArray();

        // Only the nearest candidate matters: if it is an Entity, such as the target itself, both
        // outputs stay null even when an obstacle lies further along.
        var target = targetsInRaycast.FirstOrDefault();

        if (target != null)
        {
            hitExplosiveObstacle = target.GetComponent<ExplosiveBehaviour>();
            // An explosive hit also looks up a destructible among its RootObject's children, and a
            // destructible hit looks up an explosive the same way, so the result can carry both.
            if (hitExplosiveObstacle != null)
            {
                hitObstacle = hitExplosiveObstacle.RootObject.GetComponentInChildren<DestructibleBehaviour>();
            }
            else
            {
                hitObstacle = target.GetComponent<DestructibleBehaviour>();
                if (hitObstacle != null)
                {
                    hitExplosiveObstacle = hitObstacle.RootObject.GetComponentInChildren<ExplosiveBehaviour>();
                }
            }
        }

        static bool IsObstacleToRaycast(Collider collider)
        {
            if (collider.attachedRigidbody == null)
            {
                // Colliders without a rigidbody, including any such ground-layer ones, never
                // count, so they do not stop the search.
                return false;
            }
            else if (collider.attachedRigidbody.GetComponent<Entity>() != null && !collider.isTrigger)
            {
                // Entities count only through non-trigger colliders.
                return true;
            }
            // while these two are technically not necessary, they ensure we can override layer globally without the need for exclusion
            else if (collider.attachedRigidbody.GetComponent<ExplosiveBehaviour>() != null)
            {
                return true;
            }
            else if (collider.attachedRigidbody.GetComponent<DestructibleBehaviour>() != null)
            {
                return true;
            }

            return false;
        }
    }
}
