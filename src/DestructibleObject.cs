/*
 * Makes a self-contained scene object breakable. Awake moves it onto an interaction layer, caches
 * its renderers and tags every child collider with a back reference. Destruct plays particles and
 * sound, chains to linked objects and destroys the object. Collision code can reach the owner
 * through DestructibleObjectCollider.
 */
using System;
using System.Linq;
using NaughtyAttributes;
using MibeNo.Audio;
using MibeNo.Utility;
using UnityEngine;
using Utility;
using Random = UnityEngine.Random;


public class DestructibleObject : MonoBehaviour, IDestructibleObject {
	[SerializeField] private SoundEffect destroySound;

	[SerializeField] private ParticleSystem[] destroyParticlesPrefabs;

	[SerializeField] private DestructibleObject[] connectedDestructibles;

	[SerializeField] private bool isTrigger;

	[SerializeField] private bool useAdaptiveParticles = true;
	[SerializeField] private bool adaptiveParticlesUseSmoke = true;

	private AdaptiveDestructionParticles adaptiveParticlesPrefab;

	private MeshRenderer[] meshRenderers;
	private MeshRenderer biggestMeshRenderer;
	private bool isDestroyed;

	public GameObject RootObject => gameObject;


	private void Awake() {
		// isTrigger only chooses the layer name; the same layer is then applied to every child.
		int layer = LayerMask.NameToLayer(isTrigger ? "InteractiveEnvironmentTriggers" : "InteractiveEnvironment");
		TransformUtility.ChangeLayerRecursively(gameObject, layer);

		meshRenderers = GetComponentsInChildren<MeshRenderer>();
		biggestMeshRenderer = meshRenderers.MaxBy(x => x.bounds.size.sqrMagnitude);

		foreach (Collider collider in GetComponentsInChildren<Collider>()) {
			// Colliders that already carry the component are left as they are, so Init is not
			// called on them and they keep their own reference.
			if (collider.GetComponent<DestructibleObjectCollider>() == null) {
				collider.gameObject.AddComponent<DestructibleObjectCollider>().Init(this);
			}
		}

		// Resources.Load yields null when the asset is missing, and Destruct then skips the
		// adaptive particles.
		var adaptiveDestructionParticlesPrefab = Resources.Load<AdaptiveDestructionParticles>("AdaptiveDestructionParticles");
		SetAdaptiveParticlesPrefab(adaptiveDestructionParticlesPrefab);
	}

	[Button(enabledMode: EButtonEnableMode.Playmode)]
	public void Destruct() {
		if (isDestroyed) {
			return;
		}
		isDestroyed = true;

		// Each prefab spawns at the centre of the largest renderer, pointing up;
		// CustomUpdateParticles, when present, is started instead of the plain system.
		foreach (var prefab in destroyParticlesPrefabs) {
			var particles = Instantiate(prefab, biggestMeshRenderer.bounds.center, Quaternion.LookRotation(Vector3.up));
			ParticlesUtility.SetStopAction(particles, ParticleSystemStopAction.Destroy);

			var customParticles = particles.GetComponent<CustomUpdateParticles>();
			if (customParticles != null) {
				customParticles.Play();
			}
			else {
				particles.Play();
			}
		}

		if (useAdaptiveParticles && adaptiveParticlesPrefab != null) {
			foreach (var meshRenderer in meshRenderers) {
				// One adaptive effect is spawned per mesh renderer, parented to this object's
				// parent so it outlives Destroy(gameObject).
				Instantiate(adaptiveParticlesPrefab, transform.parent).Play(meshRenderer, ParticleSystemStopAction.Destroy, adaptiveParticlesUseSmoke);
			}
		}

		destroySound.Play();

		// Connected objects are destroyed recursively. Because Destroy is deferred, a flag stops
		// two objects that list each other from recursing without end.
		foreach (var destructible in connectedDestructibles) {
			if (destructible != null) {
				destructible.Destruct();
			}
		}

		Destroy(gameObject);
	}

	public void SetAdaptiveParticlesPrefab(AdaptiveDestructionParticles adaptiveParticlesPrefab) {
		this.adaptiveParticlesPrefab = adaptiveParticlesPrefab;
	}
}
