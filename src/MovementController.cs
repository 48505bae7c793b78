/*
 * Turns per-frame planar input into smoothed velocity and passes the resulting displacement to
 * CharacterMovementNew on each Update. Callers must call Move every frame, because Update clears
 * the input after using it; without fresh input the speed damps to zero. While PhysicsState
 * reports unstoppable movement, Update returns early and leaves the input and speed as they are.
 * The remaining methods adjust speed directly or forward to the movement component.
 */
using MibeNo.Utility;
using UnityEngine;
using MibeNo.MovementSystems;

public class MovementController : MonoBehaviour
{
    [SerializeField] private float moveSpeed = 1;
    [SerializeField] private float smoothTime = 0.1f;
    [SerializeField] private CharacterMovementNew characterMovement;
    [SerializeField] private PhysicsState physicsState;
    [SerializeField] private bool log;
    
    private Vector2 Input { get; set; }
    public Vector2 CurrentSpeed { get; private set; } = Vector2.zero;
    private Vector2 acceleration = Vector2.zero;

    public CharacterMovementNew CharacterMovement => characterMovement;

    public float MaxSpeed => moveSpeed;
    
    private void Update()
    {
        if (physicsState.UnstoppableMovementActive)
        {
            return;
        }
    
        // A normalized input scales the speed; for example, moveSpeed 1 and input (0.5, 0) target
        // 0.5 units per second along x.
        var targetSpeed = moveSpeed * Input;
        // SmoothDamp reaches the target in roughly smoothTime seconds; acceleration carries the
        // rate of change between frames.
        CurrentSpeed = Vector2.SmoothDamp(CurrentSpeed, targetSpeed, ref acceleration, smoothTime);
        // The top-down x and y map to world x and z, and multiplying by deltaTime turns speed into
        // this frame's displacement.
        characterMovement.Move(new Vector3(CurrentSpeed.x, 0, CurrentSpeed.y) * Time.deltaTime);
    
        // Input lasts one frame, so movement stops smoothly once the caller stops calling Move.
        Input = Vector2.zero;
    }

    public void Move(Vector2 topDownNormalizedSpeed)
    {
        Input = topDownNormalizedSpeed;
        if (log)
        {
            Debug.Log($"Set input: {Input}");
        }
    }

    public void MoveMaxSpeed(Vector2 direction)
    {
        // Skips smoothing by jumping straight to full speed; a zero direction normalizes to zero,
        // which stops the player.
        Input = direction.normalized;
        CurrentSpeed = direction.normalized * moveSpeed;
    }

    public void SetMoveSpeed(Vector2 moveSpeed)
    {
        // Only the magnitude is clamped; with moveSpeed 1, (3, 4) becomes (0.6, 0.8). Input is
        // left unchanged, so the next Update damps toward it.
        CurrentSpeed = Vector2.ClampMagnitude(moveSpeed, this.moveSpeed);
    }

    /// <summary>
    /// Stops the player and cannot be overriden within the same frame
    /// </summary>
    public void ForceStop()
    {
        if (log)
        {
            Debug.Log("Force stop");
        }
        
        // Unlike Stop, it also calls Stop on the movement component.
        Input = Vector2.zero;
        CurrentSpeed = Vector2.zero;
        characterMovement.Stop();
    }
    
    public void Stop()
    {
        if (log)
        {
            Debug.Log("Stop");
        }
        
        // Clears input and speed but keeps the SmoothDamp acceleration and does not touch the
        // movement component.
        Input = Vector2.zero;
        CurrentSpeed = Vector2.zero;
    }

    public void PutAtPosition(Vector3 position)
    {
        characterMovement.PutAtPosition(position);
    }

    public void AddForce(Vector2 force)
    {
        // The 2D top-down force is converted to 3D before it is applied.
        characterMovement.AddForce(force.TopDown2DTo3D());
    }

    public bool IsPathClear(Vector3 direction, float maxDistance)
    {
        return characterMovement.IsClearPath(direction, maxDistance);
    }
    
    public CharacterMovementNew.StraightMotionResult SimulateStraightMotion(
        Vector3 direction,
        float maxDistance)
    {
        return characterMovement.SimulateStraightMotion(direction, maxDistance);
    }

    public CharacterMovementNew.StraightMotionResult SimulateStraightMotion(
        Vector3 startPosition,
        Vector3 direction,
        float maxDistance)
    {
        return characterMovement.SimulateStraightMotion(startPosition, direction, maxDistance);
    }
    
    public void Enable()
    {
        characterMovement.enabled = true;
    }
    
    public void Disable()
    {
        characterMovement.enabled = false;
    }
}
