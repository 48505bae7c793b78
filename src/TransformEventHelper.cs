/*
 * Moves this object to the given transform's world position.
 */
using UnityEngine;

public class TransformEventHelper : MonoBehaviour
{
    public void CopyPositionFrom(Transform target)
    {
        transform.position = target.position;
    }
}
