/*
 * Runs one dash of a character. It picks a direction, asks the movement component for a path
 * limited by both the configured dash distance and the caller's limit, and hands that path to a
 * DashLogic tween that moves the character over a fixed duration. InProgress is set before the
 * tween starts and cleared in the tween's finish callback, which then fires the per-call callback
 * and the shared OnFinished. A particle effect is spawned behind the user and switched to unscaled
 * time when the time scale is zero.
 */
using DG.Tweening;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using MibeNo.MovementSystems;
using MibeNo.Utility;
using System;

public class Dash : MonoBehaviour, IDash
{
    public class PerformResult
    {
        public Vector3 Destination { get; }

        public PerformResult(Vector3 destination)
        {
            Destination = destination;
        }
    }

    public float DashDistance => dashDistance;
    public bool InProgress { get; private set; }
    public System.Action OnFinished { get; set; }

    [SerializeField] private Transform user;
    [SerializeField] private Rigidbody rigidbody;
    [SerializeField] private CharacterMovementNew characterController;
    [SerializeField] private Collider userCollider;
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private PhysicsState physicsState;
    [SerializeField] private CharacterDirection characterDirection;
    [SerializeField] private GameObject dashParticlesPrefab;
    [SerializeField] private float dashDistance = 1f;
    [SerializeField] private float duration = 0.1f;
    [SerializeField] private Ease ease = Ease.Linear;

    private DashLogic dashLogic;

    /// <summary>
    /// DashLogic is built here from the serialized references, so Perform and Interrupt must not
    /// run before Awake.
    /// </summary>
    private void Awake()
    {
        dashLogic = new DashLogic(characterController, rigidbody, physicsState);
    }

    public bool CanPerform()
    {
        return !InProgress;
    }

    public bool IsInProgress()
    {
        return InProgress;
    }

    public void Perform(Vector2 topDownDirection, float maxRange)
    {
        Perform(topDownDirection.TopDown2DTo3D(), maxRange);
    }

    /// <summary>
    /// A zero direction keeps the current facing; a non-zero one turns the character first.
    /// </summary>
    public PerformResult Perform(Vector3 direction, float maxDistance = float.MaxValue, Action onFinished = null)
    {
        if (direction != Vector3.zero)
        {
            characterDirection.FaceDirection(direction);
        }
        else
        {
            direction = characterDirection.Direction;
        }

        InProgress = true;
        // The shorter of this component's dash distance and the caller's limit wins; the default
        // float.MaxValue leaves dashDistance in charge.
        float maxDistanceFromArgs = Mathf.Min(dashDistance, maxDistance);
        DashPath dashPath = characterController.CalculateDashPath(direction, maxDistanceFromArgs);

        dashLogic.PerformAlongPath(dashPath, duration, ease, () =>
        {
            InProgress = false;
            onFinished?.Invoke();
            OnFinished?.Invoke();
        });

        Rigidbody userBody = user.GetComponent<Rigidbody>();
        // Particles spawn half a unit up and one unit back along the dash direction; with time
        // stopped they and any CustomUpdateParticles are moved off scaled time so they still play.
        ParticleSystem dashParticlesInstance = Instantiate(dashParticlesPrefab, userBody.position + Vector3.up * 0.5f - direction * 1f, userBody.rotation).GetComponent<ParticleSystem>();
        if (Time.timeScale == 0f)
        {
            foreach (var particle in dashParticlesInstance.GetComponentsInChildren<ParticleSystem>())
            {
                var main = particle.main;
                main.useUnscaledTime = true;
            }

            var customParticles = dashParticlesInstance.GetComponent<CustomUpdateParticles>();
            if (customParticles != null)
                customParticles.UseTimeScale = false;
        }


        // The destination is the last mapped point of the planned path, so CalculateDashPath must
        // return at least one entry or Last throws.
        return new PerformResult(dashPath.DistanceMapToPosition.Last().Item2);
    }

    public void Interrupt()
    {
        dashLogic.Interrupt();
    }

    public void SetUser(Transform user)
    {
        this.user = user;
    }
}
