/*
 * Provides inspector buttons that make the destruction particle component copy the test mesh
 * renderer's shape, and with Match its color too.
 */
using NaughtyAttributes;
using UnityEngine;

public class Sandbox : MonoBehaviour
{
	[SerializeField]
	private AdaptiveDestructionParticles adaptiveDestructionParticles;
	[SerializeField]
	private MeshRenderer testMeshRenderer;

	[Button]
	public void Match()
	{
		adaptiveDestructionParticles.MatchShape(testMeshRenderer);
		adaptiveDestructionParticles.MatchColor(testMeshRenderer);
	}

	[Button]
	public void MatchShape()
	{
		adaptiveDestructionParticles.MatchShape(testMeshRenderer);
	}
}
