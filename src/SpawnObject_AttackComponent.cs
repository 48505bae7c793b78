/*
 * On perform, spawns a prefab at an offset and rotation relative to the user, parented either to
 * the user or to the user's parent.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnObject_AttackComponent : MonoBehaviour, IAttackLifeCycleComponent
{
    [field: SerializeField] public GameObject User { get; set; }

    [SerializeField] private GameObject objectToSpawn;

    [SerializeField] private Vector3 localOffset;
    [SerializeField] private Vector3 localRotation;

    [SerializeField] private bool localSpace = true;

    public void OnPerform(IReadOnlyList<Entity> targets)
    {
        // TransformVector applies the user's rotation and scale to the offset.
        var worldPosition = User.transform.position + User.transform.TransformVector(localOffset);
        var worldRotation = User.transform.rotation * Quaternion.Euler(localRotation);

        // Passing a parent with a world position and rotation keeps the spawn's world placement in
        // both cases.
        Instantiate(objectToSpawn, worldPosition, worldRotation, localSpace ? User.transform : User.transform.parent);
    }
}
