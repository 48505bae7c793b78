/*
 * Holds the throwable prefabs that DestructibleBehaviour scatters when the obstacle breaks.
 */
using UnityEngine;


	public class DestructibleObjectConfig : MonoBehaviour {
		[SerializeField] private Throwable[] droppedThrowablesOnDestroyed;

		public Throwable[] DroppedThrowables => droppedThrowablesOnDestroyed;
	}
