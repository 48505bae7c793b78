/*
 * Moves a character with DOTween over a fixed duration, either straight to a point or along a path
 * given as distance-to-position pairs. Each run stores its tween in dashTween so Interrupt can
 * kill it, and subscribes to PhysicsState's unstoppable-movement event so that such movement also
 * kills the dash. Killing and completing both go through a guarded finish handler that
 * unsubscribes and calls the caller's callback once.
 */
using DG.Tweening;
using UnityEngine;
using MibeNo.MovementSystems;
using System;

public class DashLogic
{
    private CharacterMovementNew CharacterController { get; }
    private Rigidbody Rigidbody { get; }
    private PhysicsState PhysicsState { get; }

    /// <summary>
    /// Only the latest run's tween is held; starting a new run overwrites it without killing the
    /// previous one.
    /// </summary>
    private Tween dashTween;

    public DashLogic(CharacterMovementNew characterController, Rigidbody rigidbody, PhysicsState physicsState)
    {
        CharacterController = characterController;
        Rigidbody = rigidbody;
        PhysicsState = physicsState;
    }

    public void PerformToTargetPosition(Vector3 targetPosition, float duration, Ease ease, Action onFinished)
    {
        // Durations of 0.01 or less skip tweening: the character is stopped, placed at the target
        // at once and the callback fires immediately, with no event subscription.
        if (duration <= 0.01f)
        {
            CharacterController.Stop();
            CharacterController.PutAtPosition(targetPosition);
            InterruptDashInline();

            return;
        }

        // Guard shared by OnKill and OnComplete, because a completing tween also reports a kill
        // and cleanup must run once.
        bool finished = false;

        dashTween = DOTween.To(() => Rigidbody.position, (newVal) =>
        {
            if (CharacterController != null)
            {
                CharacterController.MoveToPosition(newVal);
            }
            else
            {
                // Without a movement controller only X and Z follow the tween; the body keeps its
                // current height.
                Rigidbody.position = new Vector3(newVal.x, Rigidbody.position.y, newVal.z);
            }
        }, targetPosition, duration)
            .SetEase(ease)
            .OnKill(InterruptDash)
            .OnComplete(InterruptDash);

        // Subscribed only after dashTween is assigned, since the handler kills that tween.
        PhysicsState.OnUnstoppableMovementRegistered += InterruptDashOnContext;

        void InterruptDashOnContext()
        {
            dashTween.Kill();
        }

        void InterruptDash()
        {
            if (finished) return;
            finished = true;
            dashTween = null;
            PhysicsState.OnUnstoppableMovementRegistered -= InterruptDashOnContext;
            onFinished?.Invoke();
        }

        void InterruptDashInline()
        {
            dashTween = null;
            onFinished?.Invoke();
        }
    }

    /// <summary>
    /// The tween drives progress from 0 to 1; progress times MaxDistance gives the distance
    /// travelled, which is found in the distance map and interpolated inside the matching segment.
    /// </summary>
    public void PerformAlongPath(DashPath dashPath, float duration, Ease ease, Action onFinished)
    {
        float progress = 0f;
        bool finished = false;

        dashTween = DOTween.To(() => progress, (newVal) =>
        {
            progress = newVal;
            // The position is taken from the current progress, which is updated first.
            float currentDistance = dashPath.MaxDistance * progress;
            for (int i = 0; i < dashPath.DistanceMapToPosition.Count - 1; i++)
            {
                float currentSegmentMinDistance = dashPath.DistanceMapToPosition[i].Item1;
                float currentSegmentMaxDistance = dashPath.DistanceMapToPosition[i + 1].Item1;

                // Pairs must be in ascending distance order. Example: (0,A),(2,B),(5,C) with
                // distance 3.5 hits the second segment at InverseLerp(2,5,3.5) = 0.5, halfway from
                // B to C; a boundary value matches the earlier segment, and a distance in no
                // segment leaves the character where it is.
                if (currentDistance >= currentSegmentMinDistance && currentDistance <= currentSegmentMaxDistance)
                {
                    Vector3 currentSegmentMinPos = dashPath.DistanceMapToPosition[i].Item2;
                    Vector3 currentSegmentMaxPos = dashPath.DistanceMapToPosition[i + 1].Item2;
                    var position = Vector3.Lerp(currentSegmentMinPos, currentSegmentMaxPos, Mathf.InverseLerp(currentSegmentMinDistance, currentSegmentMaxDistance, currentDistance));
                    CharacterController.MoveToPosition(position);
                    break;
                }
            }
        }, 1f, duration)
            .SetEase(ease)
            .OnKill(InterruptDash)
            .OnComplete(InterruptDash);

        PhysicsState.OnUnstoppableMovementRegistered += InterruptDashOnContext;

        void InterruptDashOnContext()
        {
            dashTween.Kill();
        }

        void InterruptDash()
        {
            if (finished) return;
            finished = true;
            dashTween = null;
            PhysicsState.OnUnstoppableMovementRegistered -= InterruptDashOnContext;
            onFinished?.Invoke();
        }
    }

    public void Interrupt()
    {
        // IsActive is false for a null tween, so with no dash running this does nothing; otherwise
        // the kill runs that run's finish handler.
        if (dashTween.IsActive())
        {
            dashTween.Kill();
            dashTween = null;
        }
    }
}
