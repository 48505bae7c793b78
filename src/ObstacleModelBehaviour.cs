/*
 * Finds the largest renderer under an obstacle model, sizes its NavMeshObstacle to match, and
 * exposes the outline pulse toggle used by hazards.
 */
using System.Linq;
using NaughtyAttributes;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.AI;


public class ObstacleModelBehaviour : MonoBehaviour {
	[SerializeField] private GameObject rootObject;

	[SerializeField] private GameObject model;
	[SerializeField] private NavMeshObstacle navMeshObstacle;
	[SerializeField] private PixelOutlinePulse outlinePulse;

	public MeshRenderer BiggestMeshRenderer { get; private set; }

	public GameObject RootObject => rootObject;

	public bool OutlinePulseEnabled {
		get => outlinePulse.enabled;
		set => outlinePulse.enabled = value;
	}


	private void Awake() {
		BiggestMeshRenderer = GetBiggestMeshRenderer();
		MatchNavMeshObstacleSize();
	}

	private MeshRenderer GetBiggestMeshRenderer() {
		// World bounds sizes are compared squared: (2,1,1) scores 6 and beats (1,1,1) at 3. First
		// needs at least one MeshRenderer under the model.
		return model.GetComponentsInChildren<MeshRenderer>()
			.OrderByDescending(x => x.bounds.size.sqrMagnitude)
			.First();
	}

	[Button(enabledMode: EButtonEnableMode.Always)]
	private void MatchNavMeshObstacleSize() {
		// Outside play mode, Awake has not set the property, so the button computes it fresh.
		MeshRenderer biggestRenderer = BiggestMeshRenderer != null ? BiggestMeshRenderer : GetBiggestMeshRenderer();

		navMeshObstacle.size = biggestRenderer.localBounds.size;
		navMeshObstacle.center = biggestRenderer.localBounds.center;
	}
}
