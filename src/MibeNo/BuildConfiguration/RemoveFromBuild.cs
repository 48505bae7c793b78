/*
 * Holds two serialized per-platform flags and has no behavior of its own. Outside code can read
 * them but not set them.
 */
using UnityEngine;

namespace MibeNo.BuildConfiguration
{
	public class RemoveFromBuild : MonoBehaviour
	{
		[field: SerializeField] public bool RemoveFromWebGL { get; private set; } = false;
		[field: SerializeField] public bool RemoveFromWindows { get; private set; } = false;
	}
}
