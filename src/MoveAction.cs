/*
 * A directional action that is always allowed and passes the top-down direction straight to the
 * character's movement.
 */
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;
using UnityEngine;

public class MoveAction : MonoBehaviour, IDirectionalAction
{
    [SerializeField]
    private CharacterMovement characterMovement;

    public bool CanPerform()
    {
        return true;
    }

    public void Perform(Vector2 topDownDirection)
    {
        characterMovement.Move(topDownDirection);
    }
}
