/*
 * Computes where a dash toward a target should end: short of the target by a set gap, and never
 * longer than a maximum dash length.
 */
using UnityEngine;

public static class CombatMaths
{
    public static Vector3 DashToTargetDestination(Transform user, Transform target, float minDistFromTarget, float maxDashDistance)
    {
        return DashToTargetDestination(user.transform.position, target.transform.position, minDistFromTarget, maxDashDistance);
    }

    public static Vector3 DashToTargetDestination(Vector3 userPos, Vector3 targetPos, float distFromTarget, float maxDashDistance)
    {
        Vector3 toTarget = targetPos - userPos;
        // Example: target 10 away, gap 2, cap 5 gives min(8, 5) = 5; inside the gap the distance
        // goes negative, so the point lies on the far side away from the target.
        float distance = toTarget.magnitude - distFromTarget;
        distance = Mathf.Min(distance, maxDashDistance);
        return userPos + toTarget.normalized * distance;
    }
}
