/*
 * Carries out an enemy's ranged shot: it picks a direction, takes the first target in the attack
 * shape, resolves the hit through attackHit and spawns bullet trail effects that show how the shot
 * ended. Perform chooses between a trail into the target, a trail that flies past when the shot is
 * dodged, an extra return trail when it is deflected, and a trail to any obstacle reported in the
 * path. Prepare and VisualPrepare forward timed events to the enemy attack components. After the
 * result is known, Perform notifies those components and the life-cycle components.
 */
using System.Linq;
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;
using UnityEngine;

public class EnemyShootAttackLogic : MonoBehaviour
{
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;

    [SerializeField] private CharacterDirection characterDirection;
    [SerializeField] private AttackShape attackShape;

    [SerializeField] private LayerMask groundLayer;

    [SerializeField] private LayerMask attackLayer;

    [SerializeField] private GameObject user;

    [SerializeField] private EnemySequencesSystem.AttackLifeCycleComponents attackLifeCycleComponents;

    [SerializeField] private EnemySequencesSystem.EnemyAttackComponents enemyAttackComponents;

    [SerializeField] private EnemySequencesSystem.AttackHitComponents attackHitComponents;

    [SerializeField] private AttackHit attackHit;

    [SerializeField] private ParticleSystem bulletTrailPrefab;

    [SerializeField] private ParticleSystem bulletDeflectedTrailPrefab;

    [SerializeField] private ParticleSystem bulletGroundHitPrefab;

    /// <summary>
    /// A single spawner serves all trails, and each trail is parented under the user's parent
    /// transform.
    /// </summary>
    private BulletTrailSpawner bulletTrailSpawner = new();

    private const bool ObstaclesShootingEnabled = false;

    public AttackType AttackType => attackHit.AttackType;

    /// <summary>
    /// Closes the previous response window before preparing the new one.
    /// </summary>
    public void Prepare(TimedEvent timedEvent)
    {
        enemyAttackComponents.OnWindowClose(timedEvent);
        enemyAttackComponents.OnPrepare(timedEvent);
    }

    public void VisualPrepare(TimedEvent timedEvent)
    {
        enemyAttackComponents.OnBeat(timedEvent);
    }

    public bool IsResponseCorrect(AttackResponse attackResponse)
    {
        return attackHit.IsResponseCorrect(attackResponse);
    }

    public EnemyShootAttack.AttackResult Perform(TimedEvent timedEvent, Vector2 direction,
        AttackResponse attackResponse, double time,
        bool dealDamage = true, bool allowBalanceDecrease = true, bool useHitFX = true)
    {
        // Determine direction
        if (direction == Vector2.zero)
        {
            // A zero direction means no aim was given, so the current facing is used.
            direction = characterDirection.Direction.TopDown3DTo2D();
        }

        characterDirection.FaceDirection(direction.TopDown2DTo3D());

        // Targets
        var targets = attackShape.GetTargetsInRange(direction.TopDown2DTo3D());
        // Only the first target the shape returns is used.
        var target = targets.FirstOrDefault();

        var targetsArray = new[] { target };

        // Decide result of the attack and what to wait
        EnemyShootAttack.AttackResult result;
        if(target != null)
        {
            // Recomputed from user to target, so the path check follows the real line of fire
            // rather than the aim direction.
            var attackDirection = (target.transform.position - user.transform.position).normalized;

            // Check for destructible in the path
            GetObstacleInPath(attackDirection.TopDown3DTo2D(), out var obstaclesInPath, out var explosivesInPath);

            // If there is an obstacle spawn bullet trail that will hit it instead
            if(obstaclesInPath != null || explosivesInPath != null)
            {
                // When both are reported the obstacle wins over the explosive, and the trail ends
                // half a unit above it.
                var hitPosition = (obstaclesInPath != null ? obstaclesInPath.transform.position : explosivesInPath.transform.position) + Vector3.up * 0.5f;
                SpawnBulletTrail(hitPosition);

                // No target hits are recorded because the obstacle takes the shot; the obstacle
                // and explosive are passed on in the result.
                result = new EnemyShootAttack.AttackResult(new TargetHit[]{}, obstaclesInPath, explosivesInPath, dealDamage);
            }
            else
            {
                var attackResult = attackHit.PerformAttack(targetsArray, timedEvent, attackResponse, dealDamage, allowBalanceDecrease, useHitFX);

                // If attack not dodged spawn regular trail to target
                if(attackResult.TargetHits.Count(x => !x.CorrectResponse || !x.AttackResponse.Dodge) > 0)
                {
                    // Any hit that is not a correct dodge counts as landing. A correct block, for
                    // example, still draws the trail into the target 1.3 units up, and only a
                    // correct dodge sends it past.
                    SpawnBulletTrail(target.transform.position + Vector3.up * 1.3f);
                }
                // If dodged spawn trail that does not end at the target
                else
                {
                    // The trail follows the user-to-target line past the target instead of ending
                    // on it.
                    SpawnBulletTrailNoTarget((target.transform.position - user.transform.position).TopDown3DTo2D().normalized);
                }

                

                // If attack deflected spawn deflect trail that goes to user
                if (attackResult.TargetHits.Count(x => x.CorrectResponse && x.Deflected && !x.AttackResponse.Dodge) > 0)
                {
                    // A correct, non-dodge deflection adds a trail from the target back to the
                    // user, on top of the trail already drawn to the target.
                    SpawnDeflectTrail(target.transform.position + Vector3.up * 1.3f, user.transform.position + Vector3.up * 1f);
                }

                result = new EnemyShootAttack.AttackResult(attackResult.TargetHits, null, null, dealDamage);
            }
        }
        else
        {
            // With no target, the aim direction itself is checked for obstacles.
            var attackDirection = direction;

            // Check for destructible in the path
            GetObstacleInPath(attackDirection, out var obstaclesInPath, out var explosivesInPath);

            // If there is an obstacle spawn bullet trail that will hit it instead
            if(obstaclesInPath != null || explosivesInPath != null)
            {
                var hitPosition = (obstaclesInPath != null ? obstaclesInPath.transform.position : explosivesInPath.transform.position) + Vector3.up * 0.5f;
                SpawnBulletTrail(hitPosition);
            }
            else
            {
                SpawnBulletTrailNoTarget(direction);
            }

            result = new EnemyShootAttack.AttackResult(new TargetHit[]{}, obstaclesInPath, explosivesInPath, dealDamage);
        }

        // Notify components
        enemyAttackComponents.OnNextWindowClose(timedEvent, attackResponse, time);
        // Components get the same targetsArray that was handed to attackHit.
        enemyAttackComponents.OnPerform(targetsArray);
        attackLifeCycleComponents.OnPerform(targetsArray);

        return result;
    }

    public void SpawnBulletTrail(Vector3 targetPosition)
    {
        // Regular shots start 1.25 units above the user. They use density 0.75, against 1.25 for
        // deflected trails.
        SpawnTrail(bulletTrailPrefab, user.transform.position + Vector3.up * 1.25f, targetPosition, 0.75f);
    }

    public void SpawnDeflectTrail(Vector3 sourcePos, Vector3 targetPos)
    {
        SpawnTrail(bulletDeflectedTrailPrefab, sourcePos, targetPos, 1.25f);
    }

    private void SpawnTrail(ParticleSystem trailPrefab, Vector3 startPos, Vector3 endPos, float density)
    {
        bulletTrailSpawner.SpawnTrail(trailPrefab, startPos, endPos, density, user.transform.parent);
    }

    private void SpawnBulletTrailNoTarget(Vector2 direction)
    {
        // The ground-hit prefab and groundLayer go to the spawner so it can handle where a shot
        // with no target lands.
        bulletTrailSpawner.SpawnBulletTrailNoTarget(
            bulletTrailPrefab,
            bulletGroundHitPrefab,
            user.transform.position + Vector3.up * 1.25f,
            direction,
            0.75f,
            user.transform.parent,
            groundLayer
            );
    }

    private void GetObstacleInPath(Vector2 direction, out DestructibleBehaviour hitObstacle, out ExplosiveBehaviour hitExplosiveObstacle)
    {
        hitObstacle = null;
        hitExplosiveObstacle = null;
    }

    public void SetLoseBalanceOnParried(bool loseBalance)
    {
        attackHit.SetLoseBalanceOnParried(loseBalance);
    }
}
