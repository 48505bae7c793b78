/*
 * On Awake, replaces the MeshRenderer's shared material with the one GetPlatformMaterial returns,
 * which is the PCMaterial field.
 */
using UnityEngine;

namespace MibeNo.BuildConfiguration
{
	[RequireComponent(typeof(MeshRenderer))]
	public class PlatformSpecificMaterial : MonoBehaviour
	{
		[SerializeField] private Material PCMaterial;
		[SerializeField] private Material WebGLMaterial;

		private void Awake()
		{
			MeshRenderer renderer = GetComponent<MeshRenderer>();
			renderer.sharedMaterial = GetPlatformMaterial();
		}

		private Material GetPlatformMaterial()
		{
			return PCMaterial;
		}
	}
}
