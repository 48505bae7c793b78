/*
 * Kills a character either by being run over or by a knockback. Both paths disable the entity's
 * collider and every child collider of the colliders object. Both fade the entity out after 1 s
 * and destroy it 2 s after that. The knockback path hands the body to physics: it launches the
 * rigidbody with a randomized speed, drag and gravity, and can start a blood drip. It can also
 * listen for a wall impact, which freezes the body on the first qualifying hit and plays a wall
 * animation with particles and a blood splash.
 */
using DG.Tweening;
using System;
using System.Collections;
using MibeNo.Audio;
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;
using UnityEngine;

public class DeathAction : DeathActionBase
{
    [SerializeField] private bool wallHitEnabled = true;
    [SerializeField] private bool bloodDripEnabled = true;

    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private CharacterDirection characterDirection;
    [SerializeField] private EnemyFX enemyFX;
    [SerializeField] private Entity entity;

    [SerializeField] private GameObject model;
    [SerializeField] private GameObject colliders;
    [SerializeField] private Collider horizontalBodyCollider;
    [SerializeField] private PhysicsCallbacks physicsCallbacks;
    [SerializeField] private ParticleSystem[] bodyDragParticles;
    [SerializeField] private ParticleSystem bodyHitWallParticlesPrefab;
    [SerializeField] private RanOverBehaviour ranOverBehaviour;
    [SerializeField] private LayerMask groundLayer;

    private CharacterActionBehaviour characterAction;

    private bool inProgress;


    private void Awake()
    {
        // The condition always passes and every action is interrupted, so death starts whatever
        // else is running.
        characterAction = new CharacterActionBehaviour(() => true, this);
        characterAction.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
    }

    public override void PerformByRunOver(Vector2 hitVelocity)
    {
        characterAction.Perform(() =>
        {
            inProgress = true;

            entity.GetComponent<Collider>().enabled = false;
            foreach (var col in colliders.GetComponentsInChildren<Collider>())
            {
                col.enabled = false;
            }

            ranOverBehaviour.Perform(hitVelocity);
            StartCoroutine(DelayedFadeOut());
        });

    }


    public override void Perform(Vector2 knockbackForce, SoundEffect defaultDeathSound)
    {
        characterAction.Perform(() =>
        {
            inProgress = true;

            characterAnimations.KnockdownDeath.Play();
            defaultDeathSound.Play();

            // A knockback of magnitude 1 gives a launch speed between 5 and 5.5.
            var velocity = knockbackForce.TopDown2DTo3D() * UnityEngine.Random.Range(5f, 5.5f);
            var drag = 5f;

            var characterMovement = entity.GetComponent<MibeNo.MovementSystems.CharacterMovementNew>();
            var physicsState = entity.GetComponent<PhysicsState>();

            physicsState.RegisterUnstoppableMovement();
            characterMovement.enabled = false;
            entity.GetComponent<Collider>().enabled = false;
            foreach (var col in colliders.GetComponentsInChildren<Collider>())
            {
                col.enabled = false;
            }

            var rb = entity.GetComponent<Rigidbody>();

            if (bloodDripEnabled)
            {
                enemyFX.BloodDripSpawner.Activate();
            }


            var wallHit = false;

            if (wallHitEnabled)
            {
                // wallHit is captured for each Perform, so within one death only the first
                // qualifying collision is handled.
                physicsCallbacks.OnCollisionEnterEvent += collision =>
                {
                    // Only collisions with layers in groundLayer count as walls.
                    if (!groundLayer.ContainsLayer(collision.gameObject.layer)) return;
                    if (wallHit) return;

                    // The bounce is the relative velocity projected onto the impulse direction and
                    // flattened onto the XZ plane.
                    var bounceDir = Vector3.Project(collision.relativeVelocity, collision.impulse.normalized).OnlyXZ(0);
                    // Weak or glancing hits are ignored. At a launch speed of 5, a bounce below
                    // 1.5 is rejected, as is a bounce more than 45 degrees from the reverse of the
                    // launch direction.
                    if (bounceDir.magnitude < velocity.magnitude * 0.3f) return;
                    if (Vector3.Angle(velocity, -bounceDir.normalized) > 45) return;

                    wallHit = true;

                    rb.isKinematic = true;
                    rb.velocity = Vector3.zero;
                    enemyFX.BloodDripSpawner.Deactivate();

                    Vector3 wallHitPos, bloodSplashPos;

                    // Strong hits play the early animation with higher effect positions. At speed
                    // 5, a bounce of 3 gives KnockedIntoWall, while a bounce of 2 gives
                    // KnockedIntoWallLate.
                    if (bounceDir.magnitude > velocity.magnitude * 0.5f)
                    {
                        characterAnimations.KnockedIntoWall.Play();

                        wallHitPos = rb.position + Vector3.up * 1f - bounceDir.normalized * 0.5f;
                        bloodSplashPos = rb.position + Vector3.up * 0.85f;
                    }
                    else
                    {
                        characterAnimations.KnockedIntoWallLate.Play();

                        wallHitPos = rb.position + Vector3.up * 0.5f - bounceDir.normalized * 0.5f;
                        bloodSplashPos = rb.position + Vector3.up * 0.35f;
                    }

                    var particles = Instantiate(bodyHitWallParticlesPrefab, wallHitPos, Quaternion.LookRotation(bounceDir));
                    particles.SetStopAction(ParticleSystemStopAction.Destroy);

                    // The splash is moved 0.5 units along the launch direction and given a random
                    // roll around that direction.
                    bloodSplashPos += velocity.normalized * 0.5f;
                    var deathSplashPosition = bloodSplashPos;
                    var deathSplashRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), velocity.normalized) * Quaternion.LookRotation(velocity.normalized);

                    enemyFX.BloodSplashSpawner.SpawnSplashAtPosition(deathSplashPosition, deathSplashRotation, 1.15f);
                };
            }

            // This collider is enabled after the loop, so it stays on even if it is one of the
            // children just disabled.
            horizontalBodyCollider.enabled = true;

            rb.isKinematic = false;
            rb.useGravity = true;
            rb.velocity = velocity;
            rb.drag = drag;
            rb.interpolation = RigidbodyInterpolation.Interpolate;

            // Lifts the body 0.2 units as it is launched.
            rb.MovePosition(rb.position + Vector3.up * 0.2f);

            StartCoroutine(DelayedSmokeParticles());
            StartCoroutine(DelayedFadeOut());
            StartCoroutine(DelayedDisableBloodDrip());

            // The body faces back toward the source of the knockback.
            characterDirection.FaceDirection(-knockbackForce.TopDown2DTo3D().normalized);
        });
    }

    private IEnumerator DelayedSmokeParticles()
    {
        yield return new WaitForSeconds(0.2f);

        foreach (var particle in bodyDragParticles)
        {
            particle.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The 1.5 s fade ends before Destroy runs at 2 s, so the entity is removed 3 s after this
    /// coroutine starts.
    /// </summary>
    private IEnumerator DelayedFadeOut()
    {
        yield return new WaitForSeconds(1f);

        enemyFX.FadeOut(1.5f);
        Destroy(entity.gameObject, 2);
    }

    /// <summary>
    /// The drip stops at 0.6 s unless a wall hit has already stopped it.
    /// </summary>
    private IEnumerator DelayedDisableBloodDrip() {
        yield return new WaitForSeconds(0.6f);

        enemyFX.BloodDripSpawner.Deactivate();
    }

    public override bool IsInProgress()
    {
        return inProgress;
    }
}
