/*
 * Each frame, logs whether characterMovement reports a clear path 0.5 units along its forward
 * direction, and the distance it returned.
 */
using MibeNo.MovementSystems;
using UnityEngine;

public class MovementDebug : MonoBehaviour
{
    [SerializeField]
    private CharacterMovementNew characterMovement;

    private void Update()
    {
        var result = characterMovement.IsClearPath(characterMovement.transform.forward, 0.5f, out var distance);
        Debug.Log($"Clear path: {result}  Covered distance: {distance}");
    }
}
