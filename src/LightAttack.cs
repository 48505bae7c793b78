/*
 * Performs the player's light melee attack, timed to the rhythm. It turns the user to face the
 * attack, gathers targets and hands them to the dash logic. It plays the animation and slash
 * effect, applies hits to each target and returns the hits and executions. When nothing is
 * targeted, it can leave a sword scratch on a nearby surface. It also gathers the obstacles along
 * the attack path: hittable ones are hit at once, and destructible ones are returned to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.MovementSystems;
using MibeNo.Utility;
using UnityEngine;
using Utility;

public class LightAttack : PlayerAttackBase, IMeleeDestructionAttack, IDashAttack
{
    [SerializeField] private DashAttackLogic dashAttackLogic;
    [SerializeField] private AttackAnimationComponent animationComponent;
    
    [Space]
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private LayerMask scratchLayer;
    [SerializeField] private LayerMask destructibleEnviroLayer;
    [SerializeField] private SwordScratch swordScratchPrefab;

    protected override AttackType AttackType => AttackType.Light;

    public AttackResult Perform(Vector2 direction, TimedEvent timedEvent, Action onFinished, 
        Func<RaycastHit, bool> ignoreHit = null, bool dealDamage = true, TimedEvent endTimedEvent = null, bool forceMiss = false)
    {
        // The attack lasts until the end event's target time when one is given. Otherwise it lasts
        // until the beat after the closest one.
        float beatDuration = endTimedEvent != null
            ? (float)(endTimedEvent.TimeRange.TargetTime - RhythmContext.TimeContext.PreciseTime)
            : RhythmContext.BeatSystem.GetTimeToBeat(RhythmContext.BeatSystem.GetClosestBeat() + 1);

        actionTimeState.StartProgress(beatDuration, onComplete: () =>
        {
            // The caller's callback runs first, and the class's own OnFinished is chained after it
            // when the timed progress completes.
            onFinished += OnFinished;
            onFinished?.Invoke();
        });

        // Returns true for an enemy that is not registered in the combat manager, so the dash
        // logic skips that enemy. Colliders without a rigidbody or an EnemyController are never
        // invalidated.
        bool InvalidateTarget(Collider collider)
        {
            EnemyController enemy = collider.attachedRigidbody != null ? collider.attachedRigidbody.GetComponent<EnemyController>() : null;
            return enemy != null && Singleton<GameplayManager>.GetInstance().CombatManager.RegisteredEnemies.Contains(enemy) == false;
        }

        if (direction == Vector2.zero)
        {
            // With no input direction, the attack goes where the character already faces.
            direction = characterDirection.Direction.TopDown3DTo2D();
        }

        characterDirection.FaceDirection(direction.TopDown2DTo3D());

        // Targets are gathered before the dash logic performs, and this same array drives the
        // scratch check, the lifecycle components and the damage.
        Entity[] targets = dashAttackLogic.GetTargetsInRange(direction, ignoreHit, InvalidateTarget);

        List<TargetHit> hits = new List<TargetHit>();
        List<Entity> executed = new List<Entity>();

        dashAttackLogic.Perform(targets, direction, ignoreHit, InvalidateTarget);

        if (targets.Length == 0)
        {
            // The scratch check only runs on a miss. It probes 1.75 units ahead, starting 1.4
            // units above the user's feet.
            SwordScratchDetection.DetectionResult detectionResult = new SwordScratchDetection(scratchLayer, 1.75f).DetectContactPoint(user.transform.position + Vector3.up * 1.4f, direction.TopDown2DTo3D());
            if (detectionResult.HitPoint != null)
            {
                SwordScratch swordScratch = GameObject.Instantiate(swordScratchPrefab, user.transform.parent);
                // The scratch is pulled 0.05 units back along the attack direction so that it sits
                // just in front of the surface it hit.
                swordScratch.PlayAt((Vector3)detectionResult.HitPoint - direction.TopDown2DTo3D().normalized * 0.05f, Quaternion.LookRotation(direction.TopDown2DTo3D()), ParticleSystemStopAction.Destroy);
            }
        }

        foreach (IAttackLifeCycleComponent attackComponent in attackComponents)
        {
            attackComponent.OnPerform(targets);
        }
        animationComponent.PlayAnimation(beatDuration);

        // forceMiss skips the slash effect and all target processing, but the dash, the animation
        // and the lifecycle components still run, so the result then holds empty lists.
        if(!forceMiss)
            user.GetComponent<Player>().FX.SlashFXManager.ShowLightSlash(animationComponent.AttackIndex);


        if (!forceMiss)
        {
            foreach (Entity target in targets)
            {
                TargetProcessResult result = ProcessTarget(target, dealDamage, null, true, timedEvent);
                if (result.Hit != null)
                {
                    hits.Add(result.Hit);
                }

                if (result.Executed)
                {
                    executed.Add(target);
                }
            }
        }

        AttackResult attackResult = new AttackResult(User, hits, executed);
        // OnPerform fires only after every target has been processed and the result has been
        // built.
        OnPerform?.Invoke();

        return attackResult;
    }

    public Vector3 GetAttackDestination(Vector2 direction, Func<RaycastHit, bool> isHitValid = null)
    {
        return dashAttackLogic.GetAttackDestination(direction, isHitValid);
    }

    public IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(Vector2 direction)
    {
        // Starts from the dash logic's own obstacle list and adds what overlaps near the attack's
        // end point.
        IReadOnlyList<IDestructibleObject> destructibleObjects = dashAttackLogic.GetObstaclesToDestroy(direction);

        // HashSets merge several colliders that belong to one object, so each object is counted
        // once.
        HashSet<DestructibleObject> objectsToDestroy = new HashSet<DestructibleObject>();
        HashSet<HittableObject> hittableObjects = new HashSet<HittableObject>();
        float checkRadius = 1.65f;
        // A sphere of radius 1.65, centred 1.3 units above the destination, catches the
        // environment colliders at the end of the dash.
        Collider[] overlapedObstacles = Physics.OverlapSphere(GetAttackDestination(direction) + Vector3.up * 1.3f, checkRadius, destructibleEnviroLayer, QueryTriggerInteraction.Collide);
        foreach (Collider overlapedObstacle in overlapedObstacles)
        {
            Vector3 toObstacle = overlapedObstacle.transform.position - user.transform.position;
            // Only obstacles in the half-space in front of the user count, that is, within 90
            // degrees of the attack direction.
            if (Vector3.Angle(direction.TopDown2DTo3D(), toObstacle) <= 90)
            {
                DestructibleObjectCollider destructibleObjectCollider = overlapedObstacle.GetComponent<DestructibleObjectCollider>();
                if (destructibleObjectCollider != null)
                    objectsToDestroy.Add(destructibleObjectCollider.DestructibleObject);

                HittableObjectCollider hittableObjectCollider = overlapedObstacle.GetComponent<HittableObjectCollider>();
                if (hittableObjectCollider != null)
                    hittableObjects.Add(hittableObjectCollider.HittableObject);
            }
        }

        foreach (HittableObject hittableObject in hittableObjects)
        {
            // Hittable objects are hit right here as a side effect of the query. Only destructible
            // ones are returned.
            hittableObject.Hit();
        }

        return destructibleObjects.Concat(objectsToDestroy).ToArray();
    }
}
