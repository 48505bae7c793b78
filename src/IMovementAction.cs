/*
 * Declares a movement action taking a top-down move speed and a facing direction.
 */
using UnityEngine;

public interface IMovementAction
{
    void Perform(Vector2 topDownMoveSpeed, Vector2 topDownFaceDirection);
}
