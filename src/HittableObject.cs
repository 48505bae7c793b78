/*
 * Gives scenery a reaction to hits without breaking it. Awake sets the interaction layer, caches
 * renderers and tags child colliders with HittableObjectCollider. Hit plays adaptive particles and
 * a sound on every call and keeps no state.
 */
using NaughtyAttributes;
using MibeNo.Audio;
using MibeNo.Utility;
using UnityEngine;
using Utility;


	public class HittableObject : MonoBehaviour {
		[SerializeField] private SoundEffect hitSound;

		[SerializeField] private bool useAdaptiveParticles = true;
		[SerializeField] private bool adaptiveParticlesUseSmoke = true;

		private AdaptiveDestructionParticles adaptiveParticlesPrefab;

		private MeshRenderer[] meshRenderers;
		private MeshRenderer biggestMeshRenderer;

		public GameObject RootObject => gameObject;


		private void Awake() {
			int layer = LayerMask.NameToLayer("InteractiveEnvironment");
			TransformUtility.ChangeLayerRecursively(gameObject, layer);

			meshRenderers = GetComponentsInChildren<MeshRenderer>();
			biggestMeshRenderer = meshRenderers.MaxBy(x => x.bounds.size.sqrMagnitude);

			foreach (Collider collider in GetComponentsInChildren<Collider>()) {
				// Existing HittableObjectCollider components keep their own reference; Init only
				// runs on newly added ones.
				if (collider.GetComponent<HittableObjectCollider>() == null) {
					collider.gameObject.AddComponent<HittableObjectCollider>().Init(this);
				}
			}

			// A missing resource loads as null, and Hit then skips the particles.
			var adaptiveDestructionParticlesPrefab = Resources.Load<AdaptiveDestructionParticles>("AdaptiveDestructionParticles");
			SetAdaptiveParticlesPrefab(adaptiveDestructionParticlesPrefab);
		}

		[Button(enabledMode: EButtonEnableMode.Playmode)]
		public void Hit() {
			if (useAdaptiveParticles && adaptiveParticlesPrefab != null) {
				foreach (var meshRenderer in meshRenderers) {
					// Particles are parented beside the object and given stop action None, where
					// DestructibleObject passes Destroy.
					Instantiate(adaptiveParticlesPrefab, transform.parent).Play(meshRenderer, ParticleSystemStopAction.None, adaptiveParticlesUseSmoke);
				}
			}

			hitSound.Play();
		}

		public void SetAdaptiveParticlesPrefab(AdaptiveDestructionParticles adaptiveParticlesPrefab) {
			this.adaptiveParticlesPrefab = adaptiveParticlesPrefab;
		}
	}
