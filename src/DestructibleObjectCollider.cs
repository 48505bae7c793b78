/*
 * Links a collider back to its DestructibleObject; DestructibleObject.Awake adds it and calls Init
 * when it is missing.
 */
using UnityEngine;


public class DestructibleObjectCollider : MonoBehaviour {
	[SerializeField] private DestructibleObject destructibleObject;

	public DestructibleObject DestructibleObject => destructibleObject;


	public void Init(DestructibleObject destructibleObject) {
		this.destructibleObject = destructibleObject;
	}
}
