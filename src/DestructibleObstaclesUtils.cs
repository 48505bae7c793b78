/*
 * Collects the destructible objects swept by a sphere moving from point1 to point2, and can
 * destroy them. Colliders come from a sphere cast along the segment plus an overlap test at
 * point1, with triggers included. Each collider is resolved to its destructible through its
 * attached rigidbody or a DestructibleObjectCollider. It is kept only if the destructible's root
 * lies between the end planes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class DestructibleObstaclesUtils
{
	public static IReadOnlyList<IDestructibleObject> GetObstaclesBetweenPoints(
		Vector3 point1,
		Vector3 point2,
		LayerMask groundLayer,
		float sphereRadius,
		bool point2PlaneLimit = true
	)
	{
		var point1ToPoint2Direction = point2 - point1;
		var rayCastHits = Physics.SphereCastAll(point1, sphereRadius, point1ToPoint2Direction.normalized, point1ToPoint2Direction.magnitude, groundLayer, QueryTriggerInteraction.Collide)
			.Select(x => x.collider);

		var orelapSphereHits = Physics.OverlapSphere(point1, sphereRadius, groundLayer, QueryTriggerInteraction.Collide);

		// Distinct removes colliders found by both queries. Two colliders that resolve to one
		// destructible are still added only once below.
		var hitColliders = rayCastHits
			.Concat(orelapSphereHits)
			.Distinct();

		// plane1 faces toward point2, so a root at or ahead of point1 has a non-negative distance;
		// plane2 faces back toward point1 and bounds the far end.
		var planeDirection = point1ToPoint2Direction.normalized;
		var plane1 = new Plane(planeDirection, point1);

		var plane2 = new Plane(-planeDirection, point2);

		var destructiblesToDestroy = new List<IDestructibleObject>();

		foreach (var hit in hitColliders)
		{
			// The rigidbody route is tried first; the collider component is checked only when that
			// finds nothing.
			var destructibleObject = hit.attachedRigidbody ? hit.attachedRigidbody.GetComponent<DestructibleBehaviour>() : null;
			if (destructibleObject != null)
			{
				float distanceToPlane = plane1.GetDistanceToPoint(destructibleObject.RootObject.transform.position);
				if (distanceToPlane >= 0)
				{
					if (!point2PlaneLimit || plane2.GetDistanceToPoint(destructibleObject.RootObject.transform.position) >= 0)
					{
						if (!destructiblesToDestroy.Contains(destructibleObject))
							destructiblesToDestroy.Add(destructibleObject);
					}
				}
			}
			else
			{
				var destructibleObjectCollider = hit.GetComponent<DestructibleObjectCollider>();
				if (destructibleObjectCollider != null)
				{
					float distanceToPlane = plane1.GetDistanceToPoint(destructibleObjectCollider.DestructibleObject.RootObject.transform.position);
					if (distanceToPlane >= 0)
					{
						if (!point2PlaneLimit || plane2.GetDistanceToPoint(destructibleObjectCollider.DestructibleObject.RootObject.transform.position) >= 0)
						{
							if (!destructiblesToDestroy.Contains(destructibleObjectCollider.DestructibleObject))
								destructiblesToDestroy.Add(destructibleObjectCollider.DestructibleObject);
						}
					}
				}
			}
		}

		return destructiblesToDestroy;
	}

	public static void DestroyObstaclesBetweenPoints(
		Vector3 point1,
		Vector3 point2,
		LayerMask groundLayer,
		float sphereRadius,
		bool point2PlaneLimit = true
	)
	{
		// The whole list is built before any Destruct call.
		var obstacles = GetObstaclesBetweenPoints(point1, point2, groundLayer, sphereRadius, point2PlaneLimit);

		foreach (var obstacle in obstacles)
		{
			obstacle.Destruct();
		}
	}
}
