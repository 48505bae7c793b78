/*
 * Sets the object's world rotation to fixed Euler angles in Start and in every LateUpdate, which
 * cancels any rotation inherited from parents.
 */
using UnityEngine;

public class KeepGlobalRotation : MonoBehaviour
{
    [SerializeField] private Vector3 eulerAngles;

    void Start()
    {
        transform.rotation = Quaternion.Euler(eulerAngles);
    }

    void LateUpdate()
    {
        transform.rotation = Quaternion.Euler(eulerAngles);
    }
}
