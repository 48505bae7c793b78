/*
 * Builds steering evaluators that each pair two delegates in a SimpleDirectionEvaluator. The first
 * delegate scores a candidate direction from the agent's 2D position, mostly clamped to 0..1. The
 * second returns a per-position value, which AvoidTargets fills from maxWeight. Positions live on
 * a top-down 2D plane and are converted to 3D to compare with Transforms, then converted back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;

public static class DirectionEvaluators
{
    public static IDirectionEvaluator GoTowardsTarget(Transform target, float targetDistance)
    {
        return new SimpleDirectionEvaluator(evaluatorParams =>
        {
            var toTarget = CalcToTarget(evaluatorParams);
            // A direction straight at the target scores 1, and one that is perpendicular or points
            // away scores 0.
            return Mathf.Clamp01(Vector2.Dot(evaluatorParams.Direction.normalized, toTarget.normalized)); },
            evaluatorParams =>
            {
                // Gives 1 only while farther than targetDistance: a target 5 away with
                // targetDistance 3 gives 1, and 2 away gives 0.
                if (CalcToTarget(evaluatorParams).magnitude > targetDistance)
                    return 1f;
                return 0f;
            });
        
        Vector2 CalcToTarget(DirectionEvaluatorParams evaluatorParams)
        {
            // Lifts the agent's 2D position into 3D and subtracts it from the target, then
            // flattens the result back to 2D.
            var direction = target.position - evaluatorParams.Position.TopDown2DTo3D();
            return direction.TopDown3DTo2D();
        }
    }

    public static IDirectionEvaluator GoAwayFromTarget(Transform target, float minDistance)
    {
        return new SimpleDirectionEvaluator(evaluatorParams => {
            var toTarget = CalcToTarget(evaluatorParams);
            // The dot is negated, so a direction straight away from the target scores 1.
            return Mathf.Clamp01(-Vector2.Dot(evaluatorParams.Direction.normalized, toTarget.normalized)); },
            evaluatorParams =>
            {
                // Gives 3 only while closer than minDistance, and 0 otherwise.
                if (CalcToTarget(evaluatorParams).magnitude < minDistance)
                    return 3f;
                return 0f;
            });
        
        Vector2 CalcToTarget(DirectionEvaluatorParams evaluatorParams)
        {
            var direction = target.position - evaluatorParams.Position.TopDown2DTo3D();
            return direction.TopDown3DTo2D();
        }
    }

    public static IDirectionEvaluator SurroundTarget(Transform target, bool toRight)
    {
        return new SimpleDirectionEvaluator(evaluatorParams =>
        {
            // Turning the to-target vector by ±90° makes the sideways tangent score best, with
            // toRight choosing -90°, so the agent circles the target.
            var toTargetRotated = Quaternion.Euler(0f, 0f, toRight ? -90f : 90f) * (target.position - evaluatorParams.Position.TopDown2DTo3D()).TopDown3DTo2D();
            return Mathf.Clamp01(Vector2.Dot(evaluatorParams.Direction.normalized, toTargetRotated.normalized));
        },
            evaluatorParams =>
            {
                return 0.5f;
            });
    }

    public static IDirectionEvaluator AvoidTargets(Func<Transform[]> getTargets, float avoidDistance, float maxWeight)
    {
        return new SimpleDirectionEvaluator(evaluatorParams =>
        {
            // Starts at the best score and keeps the lowest one across the nearby targets.
            float outValue = 1f;
            foreach (var target in GetTargets(evaluatorParams))
            {
                var toTarget = (target.transform.position - evaluatorParams.Position.TopDown2DTo3D()).OnlyXZ(0f).TopDown3DTo2D();
                // Random.Range with int arguments turns the vector by a random 20–39°, freshly
                // chosen for each target on each call.
                toTarget = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(20, 40)) * toTarget;
                var dot = Vector2.Dot(evaluatorParams.Direction, toTarget.normalized);
                // A dot of 0.8 toward a target gives 0.2, and directions away from every target
                // keep 1.
                outValue = Mathf.Min(outValue, 1 - Mathf.Clamp01(dot));
            }
            return outValue;
        },
            evaluatorParams =>
            {
                // Returns maxWeight while any target is within avoidDistance, and 0 when none is.
                if (GetTargets(evaluatorParams).Count > 0)
                    return maxWeight;
                return 0f;
            });

        IReadOnlyList<Transform> GetTargets(DirectionEvaluatorParams evaluatorParams)
        {
            // Keeps only the targets whose 2D distance is under avoidDistance. Both delegates call
            // this, so the target list is fetched once for each delegate.
            return getTargets().Where(x => DistanceToTarget(x) < avoidDistance).ToList();

            float DistanceToTarget(Transform target)
            {
                return Vector2.Distance(evaluatorParams.Position, target.transform.position.TopDown3DTo2D());
            }
        }
    }

    public static IDirectionEvaluator AvoidObstacles(LayerMask obstaclesLayers, float detectionDistance)
    {
        return new SimpleDirectionEvaluator(evaluatorParams =>
        {
            // Casts a thin upright box, raised 0.5 up, along the direction up to detectionDistance
            // on the given layers.
            Physics.BoxCast(evaluatorParams.Position.TopDown2DTo3D() + Vector3.up * 0.5f, new Vector3(0.15f, 1f, 0.15f), evaluatorParams.Direction.TopDown2DTo3D(), out var hit, Quaternion.identity, detectionDistance, obstaclesLayers);
            // With no hit, hit.transform is null and the direction scores as fully clear.
            if(hit.transform == null)
                return 1;
            // The score grows with the free distance: a hit at 1 with detectionDistance 4 gives
            // 0.25.
            return Mathf.Clamp01(hit.distance / detectionDistance);
        },
            evaluatorParams =>
            {
                return 10;
            });
    }
}
