/*
 * Destroys an obstacle whose model and config live on separate components: it removes the root
 * object, spawns particles facing the given direction at the centre of the model's largest
 * renderer, plays a sound and may scatter throwables around that point.
 */
using NaughtyAttributes;
using MibeNo.Audio;
using MibeNo.MovementSystems;
using MibeNo.Utility;
using UnityEngine;


public class DestructibleBehaviour : MonoBehaviour, IDestructibleObject {
	[SerializeField] private GameObject rootObject;

	[SerializeField] private DestructibleObjectConfig config;

	[SerializeField] private ObstacleModelBehaviour modelBase;

	[Space] [SerializeField]
	private ParticleSystem destructionParticlesPrefab;

	[SerializeField] private SoundEffect destroySound;

	private Collider[] colliders;

	public GameObject RootObject => rootObject;

	private Throwable[] DroppedThrowables => config.DroppedThrowables;


	private void Awake() {
		colliders = rootObject.GetComponentsInChildren<Collider>();
	}

	[Button(enabledMode: EButtonEnableMode.Playmode)]
	public void Destruct() {
		Destruct(Vector3.up);
	}

	public void Destruct(Vector3 direction) {
		// Colliders are switched off at once because Destroy only takes effect at the end of the
		// frame; until then the root and its parent stay readable below.
		foreach (Collider collider in colliders) {
			collider.enabled = false;
		}

		Destroy(rootObject);

		ParticleSystem destroyParticles = Instantiate(
			destructionParticlesPrefab,
			modelBase.BiggestMeshRenderer.bounds.center,
			Quaternion.LookRotation(direction)
		);

		ParticlesUtility.SetStopAction(destroyParticles, ParticleSystemStopAction.Destroy);

		destroySound.Play();

		Player player = Singleton<GameplayManager>.GetInstance()?.Player;
		// Throwables drop when no player is found, or when the player's throw power is on.
		if (player == null || player.ThrowPower.Enabled) {
			new DropThrowablesBehaviour().Drop(
				DroppedThrowables,
				modelBase.BiggestMeshRenderer.bounds.center,
				rootObject.transform.parent
			);
		}
	}
}
