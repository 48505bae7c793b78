/*
 * Places splash decals either where a thin sphere cast first hits a collider, attached to that
 * collider's transform, or at a given pose under the current level with a fixed tint.
 */
using NaughtyAttributes;
using UnityEngine;
using Utility;
using Random = UnityEngine.Random;

public class BloodSplashSpawner : MonoBehaviour
{
	[SerializeField] private LayerMask collisionLayer;
	[SerializeField] private BloodDrip bloodDripPrefab;
	[SerializeField] private Sprite[] splashSprites;
	[SerializeField] private Color splashTint = Color.red;
	
	public void SpawnSplashIntoDirection(Vector3 origin, Vector3 direction, float range, float size)
	{
		// When the cast hits nothing the hit's transform is null and no splash is spawned.
		Physics.SphereCast(origin, 0.1f, direction, out RaycastHit raycast, range, collisionLayer);
		if (raycast.transform != null)
		{
			// This is the point along the cast at the hit distance, the sphere's centre at contact
			// rather than the surface point.
			var hitPoint = origin + direction * raycast.distance;
			var splash = bloodDripPrefab.Instantiate(hitPoint, Quaternion.LookRotation(direction), size, splashSprites.RandomElement());
			// Parenting to the hit object makes the splash follow it if it moves.
			splash.transform.parent = raycast.transform;
		}
	}
	
	public void SpawnSplashAtPosition(Vector3 position, Quaternion rotation, float size)
	{
		var gameplayScene = Singleton<GameplayManager>.GetInstance()?.LevelInstance?.transform;
		if (gameplayScene == null)
		{
			return;
		}
		
		var splash = bloodDripPrefab.Instantiate(position, rotation, size, splashSprites.RandomElement(), new BloodDrip.Config()
		{
			Color = splashTint
		});
		splash.transform.parent = gameplayScene;
	}
}
