using System.Collections.Generic;
using MibeNo.Animations;
using MibeNo.MovementSystems;
using MibeNo.Utility;
using UnityEngine;

/// <summary>
/// What the actions and levels use to move, face and place a character. Walking and running
/// move it through the movement controller, turn it towards where it goes and play the matching
/// movement animation; a plain Move only shifts it, so an action's animation keeps playing.
/// Facing snaps, or turns over time when smooth. A facing can be locked for a moment against the
/// turning that movement input causes. While any inactivity source is registered, movement input
/// is ignored.
/// </summary>
public class CharacterMovement : MonoBehaviour
{
    [SerializeField] private Rigidbody rigidbody;
    [SerializeField] private MovementController movementController;
    [SerializeField] private CharacterDirection characterDirection;
    [SerializeField] private CharacterAnimations characterAnimations;
    /// <summary>
    /// Degrees per second for smooth facing and for turning towards the movement.
    /// </summary>
    [SerializeField] private float turnSpeed = 720f;
    /// <summary>
    /// How long a facing made with lockInput holds against movement input, in seconds.
    /// </summary>
    [SerializeField] private float faceLockDuration = 0.3f;
    /// <summary>
    /// Input below this length counts as standing still for the animations.
    /// </summary>
    [SerializeField] private float movementAnimationThreshold = 0.1f;

    private readonly HashSet<object> inactivitySources = new HashSet<object>();

    private Vector3? smoothFacingTarget;
    private float faceLockedUntil = float.MinValue;

    public Vector3 Position => rigidbody != null ? rigidbody.position : transform.position;

    /// <summary>
    /// The way the character faces, on the ground plane.
    /// </summary>
    public Vector3 Direction => characterDirection.Direction;

    /// <summary>
    /// Played instead of the regular idle while standing still; null for the regular one.
    /// </summary>
    public IAnimation IdleAnimationOverride { get; set; }

    private bool Active => inactivitySources.Count == 0;

    private bool FacingLocked => Time.time < faceLockedUntil;

    private CharacterMovementNew Motor => movementController.CharacterMovement;

    private void Update()
    {
        if (smoothFacingTarget.HasValue)
        {
            if (TurnTowards(smoothFacingTarget.Value, turnSpeed * Time.deltaTime))
            {
                smoothFacingTarget = null;
            }
        }
    }

    /// <summary>
    /// Shifts the character by the input scaled to its speed (length 1 is full speed), with no
    /// turning and no animation.
    /// </summary>
    public void Move(Vector2 topDownDirection)
    {
        if (!Active)
        {
            return;
        }

        movementController.Move(Vector2.ClampMagnitude(topDownDirection, 1f));
    }

    /// <summary>
    /// Runs at the given input (length 1 is full speed), turning towards where it runs; standing
    /// still plays the idle.
    /// </summary>
    public void Run(Vector2 topDownDirection)
    {
        if (!Active)
        {
            return;
        }

        var input = Vector2.ClampMagnitude(topDownDirection, 1f);
        movementController.Move(input);

        if (input.magnitude < movementAnimationThreshold)
        {
            PlayIdle();
            return;
        }

        TurnWithInput(input);
        characterAnimations.Run.Play();
    }

    /// <summary>
    /// Walks in combat stance: moves at a fraction of the full speed while facing
    /// topDownFaceDirection (or the way it walks when that is zero), and plays the walk matching
    /// the angle between the two.
    /// </summary>
    public void Walk(Vector2 topDownDirection, Vector2 topDownFaceDirection, float maxSpeedPercent)
    {
        if (!Active)
        {
            return;
        }

        var input = Vector2.ClampMagnitude(topDownDirection, 1f);
        movementController.Move(input * maxSpeedPercent);

        var faceDirection = topDownFaceDirection != Vector2.zero ? topDownFaceDirection : input;
        if (faceDirection.magnitude >= movementAnimationThreshold)
        {
            TurnWithInput(faceDirection);
        }

        if (input.magnitude < movementAnimationThreshold)
        {
            PlayIdle();
            return;
        }

        GetWalkAnimation(input).Play();
    }

    /// <summary>
    /// Snaps the facing to the direction. A facing that is not forced does nothing while an
    /// earlier facing holds its lock; lockInput makes this facing hold against movement input for
    /// a moment.
    /// </summary>
    public void FaceDirection(Vector2 topDownDirection, bool force = true, bool lockInput = false)
    {
        if (topDownDirection == Vector2.zero || (!force && FacingLocked))
        {
            return;
        }

        smoothFacingTarget = null;
        characterDirection.FaceDirection(topDownDirection.TopDown2DTo3D(), true);

        if (lockInput)
        {
            faceLockedUntil = Time.time + faceLockDuration;
        }
    }

    /// <summary>
    /// Faces a point, turning over time when smooth and at once otherwise.
    /// </summary>
    public void FacePosition(Vector3 position, bool smooth = true)
    {
        var direction = (position - Position).OnlyXZ();
        if (direction == Vector3.zero)
        {
            return;
        }

        if (smooth)
        {
            smoothFacingTarget = direction.normalized;
        }
        else
        {
            smoothFacingTarget = null;
            characterDirection.FaceDirection(direction, true);
        }
    }

    public void Face(Transform target, bool smooth = true)
    {
        FacePosition(target.position, smooth);
    }

    /// <summary>
    /// Turns towards the direction by one frame's worth of turning; called every frame it
    /// follows a moving target.
    /// </summary>
    public void RotateTowards(Vector2 topDownDirection)
    {
        if (!Active || topDownDirection == Vector2.zero)
        {
            return;
        }

        smoothFacingTarget = null;
        TurnTowards(topDownDirection.TopDown2DTo3D(), turnSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Stops at once, dropping the eased speed and any push.
    /// </summary>
    public void ForceStop()
    {
        movementController.ForceStop();
    }

    public void PutAtPosition(Vector3 position)
    {
        movementController.PutAtPosition(position);
    }

    public void AddForce(Vector3 force)
    {
        Motor.AddForce(force);
    }

    public CharacterMovementNew.StraightMotionResult SimulateStraightMotion(Vector3 direction, float maxDistance)
    {
        return movementController.SimulateStraightMotion(direction, maxDistance);
    }

    public bool IsPathClear(Vector3 direction, float maxDistance)
    {
        return movementController.IsPathClear(direction, maxDistance);
    }

    /// <summary>
    /// The character stops and ignores movement input until every source is unregistered; a
    /// source registered twice counts once.
    /// </summary>
    public void RegisterInactivitySource(object source)
    {
        if (inactivitySources.Add(source) && inactivitySources.Count == 1)
        {
            smoothFacingTarget = null;
            movementController.ForceStop();
        }
    }

    public void UnregisterInactivitySource(object source)
    {
        inactivitySources.Remove(source);
    }

    private void PlayIdle()
    {
        (IdleAnimationOverride ?? characterAnimations.IdleCombat2).Play();
    }

    private void TurnWithInput(Vector2 topDownDirection)
    {
        if (FacingLocked)
        {
            return;
        }

        smoothFacingTarget = null;
        TurnTowards(topDownDirection.TopDown2DTo3D(), turnSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Turns about the vertical axis by at most maxDegrees; true once the direction is reached.
    /// </summary>
    private bool TurnTowards(Vector3 direction, float maxDegrees)
    {
        direction = direction.OnlyXZ();
        if (direction == Vector3.zero)
        {
            return true;
        }

        var current = Quaternion.LookRotation(Direction.OnlyXZ() == Vector3.zero ? Vector3.forward : Direction.OnlyXZ());
        var target = Quaternion.LookRotation(direction);
        var turned = Quaternion.RotateTowards(current, target, maxDegrees);
        characterDirection.FaceDirection(turned * Vector3.forward);
        return Quaternion.Angle(turned, target) < 0.5f;
    }

    /// <summary>
    /// One of eight walks by the angle of the walk from the facing: forward within 22.5 degrees
    /// either side, then the diagonals and sides every 45 degrees.
    /// </summary>
    private IAnimation GetWalkAnimation(Vector2 topDownDirection)
    {
        var facing = Direction.TopDown3DTo2D();
        if (facing == Vector2.zero)
        {
            return characterAnimations.WalkCombatForward;
        }

        // Positive angles turn counter-clockwise from the facing, which is to its left.
        float angle = Vector2.SignedAngle(facing, topDownDirection);
        int sector = Mathf.RoundToInt(angle / 45f);
        switch (sector)
        {
            case 0:
                return characterAnimations.WalkCombatForward;
            case 1:
                return characterAnimations.WalkCombatForwardLeft;
            case 2:
                return characterAnimations.WalkCombatLeft;
            case 3:
                return characterAnimations.WalkCombatBackwardLeft;
            case -1:
                return characterAnimations.WalkCombatForwardRight;
            case -2:
                return characterAnimations.WalkCombatRight;
            case -3:
                return characterAnimations.WalkCombatBackwardRight;
            default:
                return characterAnimations.WalkCombatBackward;
        }
    }
}
