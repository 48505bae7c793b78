/*
 * Plays a run-over reaction: a hit animation plays, the character faces against the hit velocity,
 * and a short coroutine pushes it along that velocity before calling onFinished.
 */
using System;
using System.Collections;
using MibeNo.MovementSystems;
using MibeNo.Utility;
using UnityEngine;

public class RanOverBehaviour : MonoBehaviour
{
    [SerializeField] private CharacterDirection characterDirection;
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private CharacterMovementNew characterMovement;

    public void Perform(Vector2 hitVelocity, Action onFinished = null)
    {
        characterAnimations.RanOver.Play();
        characterDirection.FaceDirection(-hitVelocity.TopDown2DTo3D(), false);
        StartCoroutine(KnockbackCoro(hitVelocity, 0.05f, onFinished));
    }
    
    /// <summary>
    /// The character moves by velocity times frame time on each frame until the duration passes.
    /// For example, 0.05 seconds at 60 frames per second gives about three steps.
    /// </summary>
    private IEnumerator KnockbackCoro(Vector2 velocity, float duration, Action onFinished)
    {
        var startTime = Time.time;
        while (Time.time - startTime < duration)
        {
            characterMovement.Move(velocity.TopDown2DTo3D() * Time.deltaTime);
            yield return null;
        }
        onFinished?.Invoke();
    }
}
