/*
 * Movement action that makes the character run in the given direction and ignores the face
 * direction.
 */
using MibeNo.Utility;
using UnityEngine;

public class RunAction : MovementAction
{
    protected override void MoveImplementation(Vector2 topDownDirection, Vector2 topDownFaceDirection)
    {
        characterMovement.Run(topDownDirection);
    }
}
