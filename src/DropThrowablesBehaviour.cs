/*
 * Spawns the given throwables at one point under a parent, marks them for removal on level restart
 * and drops each one outward horizontally.
 */
using System;
using UnityEngine;


public class DropThrowablesBehaviour {
	public void Drop(Throwable[] droppedThrowablesPrefabs, Vector3 position, Transform throwablesParent) {
		float randomAngle = UnityEngine.Random.Range(0f, 360f);

		for (int i = 0; i < droppedThrowablesPrefabs.Length; i++) {
			Throwable throwable = UnityEngine.Object.Instantiate(
				droppedThrowablesPrefabs[i],
				position,
				Quaternion.identity,
				throwablesParent
			);
			
			throwable.gameObject.AddComponent<DestroyOnLevelRestart>();
			// The circle is split evenly into slots with a jitter of a quarter slot: with 4 items,
			// slot i sits at i*90° ±22.5°, all turned by one random base angle, then launched at a
			// speed of 3 to 5.
			float angleIncrement = i * 360f / droppedThrowablesPrefabs.Length +
			                       UnityEngine.Random.Range(-360f / droppedThrowablesPrefabs.Length / 4,
				                       360f / droppedThrowablesPrefabs.Length / 4);

			Vector3 randomDirection = Quaternion.AngleAxis(randomAngle + angleIncrement, Vector3.up) * Vector3.forward;
			throwable.Drop(
				throwable.transform.position,
				randomDirection * UnityEngine.Random.Range(3f, 5f)
			);
		}
	}
}
