/*
 * Holds a serialized AdaptiveInputActionIcon reference; its Awake does nothing.
 */
using UnityEngine;

public class SetPlayerInputFromManager : MonoBehaviour
{
	[SerializeField] private AdaptiveInputActionIcon icon;

	private void Awake()
	{
	}
}
