/*
 * Base for movement actions: a derived class supplies the actual movement, and this class runs it
 * through a character action behaviour. That behaviour allows the move only while no other action
 * of the character is in progress.
 */
using UnityEngine;
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;

public abstract class MovementAction : CharacterActionBase
{
    [SerializeField]
    protected CharacterMovement characterMovement;
    [SerializeField]
    private CharacterActions characterActions;
    [SerializeField]
    private Entity entity;

    private CharacterActionBehaviour characterAction;

    void Awake()
    {
        // characterActions must be assigned before Awake, because its method is captured here as
        // the perform condition.
        characterAction = new CharacterActionBehaviour(characterActions.NoActionInProgress, this);
    }

    public void Perform(Vector2 topDownMoveDirection, Vector2 topDownFaceDirection)
    {
        characterAction.Perform(() =>
        {
            MoveImplementation(topDownMoveDirection, topDownFaceDirection);
        });
    }

    protected abstract void MoveImplementation(Vector2 topDownMoveDirection, Vector2 topDownFaceDirection);

    public bool CanPerform()
    {
        return characterAction.CanPerform();
    }
}
