/*
 * Turns a character toward a direction on the XZ plane by setting its rigidbody rotation.
 * Direction reads the facing back from the rigidbody, and Face and FacePosition aim from the
 * rigidbody position toward a point.
 */
using MibeNo.Utility;
using UnityEngine;

public class CharacterDirection : MonoBehaviour
{
    [SerializeField]
    private Transform character;
    [SerializeField]
    private Rigidbody rigidbody;
    [SerializeField]
    private Transform model;
    [SerializeField]
    private bool log = false;

    /// <summary>
    /// This reads the rigidbody rather than the transform, so it reflects rotations that were set
    /// without syncing.
    /// </summary>
    public Vector3 Direction => rigidbody.rotation * Vector3.forward;

    public void FaceDirection(Vector3 direction, bool syncTransform = false)
    {
        if (log)
            Debug.Log($"CharacterDirection face direction: {direction}, sync transform: {syncTransform}", this);

        direction = direction.OnlyXZ();
        direction.Normalize();
        // A zero result, such as a target at the rigidbody's own position, leaves the rotation
        // unchanged.
        if (direction == Vector3.zero)
            return;

        var lookRotation = Quaternion.LookRotation(direction);
        // Syncing also sets this component's transform and pushes it to physics now rather than at
        // the next step.
        if (syncTransform)
        {
            transform.rotation = lookRotation;
            rigidbody.rotation = lookRotation;
            Physics.SyncTransforms();
        }
        else
        {
            rigidbody.rotation = lookRotation;
        }
    }

    public void Face(Transform target)
    {
        FaceDirection((target.position - rigidbody.position).normalized);
    }
    public void FacePosition(Vector3 position)
    {
        FaceDirection((position - rigidbody.position).normalized);
    }
}
