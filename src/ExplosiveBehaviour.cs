/*
 * Turns an obstacle into an explosive. While enabled, its root is registered with the
 * CombatManager. Explode destroys the root, plays sound and particles, damages entities inside the
 * explosion sphere, then pulses gamepad vibration and raises a camera shake.
 */
using NaughtyAttributes;
using MibeNo.Audio;
using MibeNo.Utility;
using UnityEngine;
using Utility.Events;
using MibeNo.MovementSystems;


public class ExplosiveBehaviour : MonoBehaviour {
	[SerializeField] private GameObject rootObject;

	[SerializeField] private ExplosiveHazardConfig config;

	[Space]
	[SerializeField] private ParticleSystem explosionParticlesPrefab;

	[SerializeField] private SoundEffect explosionSound;

	[SerializeField] private SphereCollider explosionArea;
	[SerializeField] private LayerMask hitLayers;

	[SerializeField] private Vector2Event cameraShakeEvent;

	public GameObject RootObject => rootObject;


	private void OnEnable() {
		if (Singleton<GameplayManager>.GetInstance() != null) {
			Singleton<GameplayManager>.GetInstance().CombatManager.RegisterExplosiveObstacle(rootObject);
		}
	}

	private void OnDisable() {
		if (Singleton<GameplayManager>.GetInstance() != null) {
			Singleton<GameplayManager>.GetInstance().CombatManager.UnregisterExplosiveObstacle(rootObject);
		}
	}

	public void Explode() {
		// Destroy is deferred to the end of the frame, so the transform and config stay usable
		// below.
		Destroy(rootObject);

		explosionSound.Play();
		var particles = Instantiate(
			explosionParticlesPrefab,
			transform.position + Vector3.up * 0.5f,
			Quaternion.LookRotation(Vector3.up)
		);

		ParticlesUtility.SetStopAction(particles, ParticleSystemStopAction.Destroy);

		foreach (Collider hitCollider in
		         PhysicsUtils.Overlap((Collider)explosionArea, hitLayers, QueryTriggerInteraction.Ignore)) {
			// Only colliders on the same GameObject as an Entity count; child colliders are
			// skipped.
			Entity entity = hitCollider.GetComponent<Entity>();
			if (entity == null) {
				continue;
			}

			Vector3 dir = entity.transform.position - transform.position;

			// The player takes a flat 1 damage and no knockback or balance loss.
			if (entity.GetComponent<Player>() != null) {
				entity.DealDamage(1);

				continue;
			}

			// Other entities must carry IKnockbackable and Balance, as both are used without
			// checks; they are knocked back with force 4 away from the blast centre.
			entity.GetComponent<IKnockbackable>()
				.Knockback(dir.normalized * 4.0f);

			var balance = entity.GetComponent<Balance>();
			balance.Decrease(config.BalanceDamageToEnemies);

			entity.DealDamage(this.config.HealthDamageToEnemies, dir.TopDown3DTo2D().normalized);
		}

		Singleton<GamepadVibrationsController>.GetInstance().Pulse(lowFrequency: 0.2f, highFrequency: 0.2f, duration: 0.25f);

		cameraShakeEvent.RaiseEvent(Random.rotation * Vector3.forward * 0.2f);
	}
}
