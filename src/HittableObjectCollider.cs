/*
 * Links a collider back to its HittableObject; HittableObject.Awake adds it when absent.
 */
using UnityEngine;


public class HittableObjectCollider : MonoBehaviour {
	[SerializeField] private HittableObject hittableObject;

	public HittableObject HittableObject => hittableObject;


	public void Init(HittableObject hittableObject) {
		this.hittableObject = hittableObject;
	}
}
