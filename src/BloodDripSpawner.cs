/*
 * Spawns blood stain decals around a character while a coroutine runs, picking a random size,
 * rotation and image for each and parenting it under the current level. All spawners share one
 * static list of live drips in spawn order. Each drip removes itself from that list when
 * destroyed, and once the list grows past its cap the oldest drip is destroyed. Activate and
 * Deactivate start and stop the repeating loop.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using Random = UnityEngine.Random;

public class BloodDripSpawner : MonoBehaviour
{
	/// <summary>
	/// This cap counts drips from every spawner, since the list below is static.
	/// </summary>
	private const int DripsLimit = 70;
	
	[SerializeField] private CharacterMovement characterMovement = default;
	[SerializeField] private BloodDrip bloodDripPrefab;
	[SerializeField] private Sprite[] stainsSprites;
	[SerializeField] private Texture2D[] stainsTextures;
	[Header("Spawn rate")]
	[SerializeField] private float minDripInterval = 0.1f;
	[SerializeField] private float maxDripInterval = 0.2f;
	[Header("Position and size")]
	[SerializeField] private float maxPositionOffset = 0.25f;
	[SerializeField] private float minSize = 0.2f;
	[SerializeField] private float maxSize = 0.4f;
	
	private static LinkedList<BloodDrip> allBloodDrips = new();
	private Coroutine currentDrippingCoroutine;

	[NaughtyAttributes.Button(EButtonEnableMode.Playmode)]
	public void Activate()
	{
		// Stopping first means a second Activate restarts the loop instead of running two spawning
		// loops at once.
		if (currentDrippingCoroutine != null)
		{
			StopCoroutine(currentDrippingCoroutine);
		}
		currentDrippingCoroutine = StartCoroutine(DrippingCoroutine());
	}
	
	[NaughtyAttributes.Button(EButtonEnableMode.Playmode)]
	public void Deactivate()
	{
		if (currentDrippingCoroutine != null)
		{
			StopCoroutine(currentDrippingCoroutine);
		}

		currentDrippingCoroutine = null;
	}

	private IEnumerator DrippingCoroutine()
	{
		while (true)
		{
			SpawnDrip();
			yield return new WaitForSeconds(Random.Range(minDripInterval, maxDripInterval));
		}
	}

	public void SpawnDrip()
	{
		var size = Random.Range(minSize, maxSize);
		SpawnDrip(size);
	}
	
	public void SpawnDrip(float size)
	{
		var gameplayScene = Singleton<GameplayManager>.GetInstance()?.LevelInstance?.transform;
		if (gameplayScene == null)
		{
			return;
		}
		
		// Rotating forward by a random angle about the up axis places the drip on a horizontal
		// circle around the character, always at the full maxPositionOffset distance.
		var position = characterMovement.Position + Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up) * Vector3.forward * maxPositionOffset;
		// Forward is first turned to point straight down, then spun by a random angle about the
		// down axis.
		var rotation = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.down) * Quaternion.FromToRotation(Vector3.forward, Vector3.down);

		// One index spans both arrays: with 3 sprites and 2 textures it is 0 to 4, and 3 selects
		// textures[0].
		var spriteOrTextureIndex = Random.Range(0, stainsSprites.Length + stainsTextures.Length);
		BloodDrip drip;
		if (spriteOrTextureIndex < stainsSprites.Length)
		{
			drip = bloodDripPrefab.Instantiate(position, rotation, size, stainsSprites[spriteOrTextureIndex]);
		}
		else
		{
			drip = bloodDripPrefab.Instantiate(position, rotation, size, stainsTextures[spriteOrTextureIndex - stainsSprites.Length]);
		}
		
		drip.transform.parent = gameplayScene;
		
		allBloodDrips.AddLast(drip);
		drip.gameObject.AddComponent<CallOnDestroy>().AddCallback(() =>
		{
			allBloodDrips.Remove(drip);
		});

		// Destroy takes effect at the end of the frame, so the oldest node is removed from the
		// list immediately rather than through its destroy callback.
		if (allBloodDrips.Count > DripsLimit)
		{
			Destroy(allBloodDrips.First.Value.gameObject);
			allBloodDrips.RemoveFirst();
		}
	}
}
