/*
 * Moves a character's body to a dash destination and then animates only its sprite model from the
 * start point to the body's new position, so the jump reads as a quick dash. The destination comes
 * from the movement component, given a hit check inverted from the caller's ignore predicate.
 * Particles spawned at the start are scaled by the dash length, and when time scale is zero both
 * the particles and the sprite tween run on unscaled time.
 */
using System;
using DG.Tweening;
using MibeNo.MovementSystems;
using UnityEngine;

public class InstantDash : MonoBehaviour
{
    [SerializeField] Transform user;
    [SerializeField] Transform spriteModel;
    [SerializeField] Collider userCollider;
    [SerializeField] CharacterMovementNew characterController;
    [SerializeField] Rigidbody rigidbody;
    [SerializeField] PhysicsState physicsState;
    [SerializeField] LayerMask groundLayer;
    [SerializeField] float dashDuration = 0.15f;
    [SerializeField] GameObject dashParticlesPrefab;

    DashLogic dashLogic;
    Tween movementTween;

    void Awake()
    {
        dashLogic = new DashLogic(characterController, rigidbody, physicsState);
    }

    public void DashTo(Vector3 destination, Func<RaycastHit, bool> ignoreHit = null)
    {
        // Direction and distance are measured from the rigidbody position, not the transform.
        var dir = destination - rigidbody.position;
        DashInDirection(dir.normalized, dir.magnitude, ignoreHit);
    }

    public Vector3 GetDashInDirectionDestination(Vector3 direction, float maxDistance, Func<RaycastHit, bool> isHitValid = null)
    {
        var destination = characterController.CalculateDashDestination(direction, maxDistance, isHitValid);
        return destination;
    }

    public DashResult DashInDirection(Vector3 direction, float maxDistance, Func<RaycastHit, bool> ignoreHit = null, float? durationOverride = null)
    {
        var initialPos = rigidbody.position;
        // Turns ignoreHit into a validity check, so a hit the caller wants ignored counts as
        // invalid; with no ignoreHit, null is passed on.
        var destination = GetDashInDirectionDestination(direction, maxDistance, ignoreHit != null ? (RaycastHit hit) => !ignoreHit(hit) : null);

        // Near-zero directions skip the effect, which needs a usable facing for LookRotation.
        if (direction.magnitude > 0.01f)
        {
            // Maps the covered distance onto 0 to 1 over 4 units, e.g. a 2 unit dash gives 0.5 and
            // any dash of 4 or more gives 1.
            float dashLengthT = Mathf.InverseLerp(0f, 4f, Vector3.Distance(initialPos, destination));

            var particlesGO = Instantiate(dashParticlesPrefab, initialPos + Vector3.up * 1f, Quaternion.LookRotation(direction));
            var particles = particlesGO.GetComponent<ParticleSystem>();

            // While time is paused, every child system is switched to unscaled time so the effect
            // still plays.
            if (Time.timeScale == 0f)
            {
                foreach (var fx in particlesGO.GetComponentsInChildren<ParticleSystem>())
                {
                    var main = fx.main;
                    main.useUnscaledTime = true;
                }
                var customUpdateParticles = particlesGO.GetComponent<CustomUpdateParticles>();
                if (customUpdateParticles != null)
                {
                    customUpdateParticles.UseTimeScale = false;
                }
            }

            foreach (var ps in particlesGO.GetComponentsInChildren<ParticleSystem>())
            {
                var emission = ps.emission;
                var burst = emission.GetBurst(0);
                // Scales the first burst's counts by dashLengthT, e.g. a maximum of 10 at 0.5
                // becomes 5.
                burst.minCount = (short)Mathf.RoundToInt(burst.minCount * dashLengthT);
                burst.maxCount = (short)Mathf.RoundToInt(burst.maxCount * dashLengthT);
                emission.SetBurst(0, burst);

                var main = ps.main;
                // Start speed is scaled the same way, so short dashes throw particles less far.
                main.startSpeed = new ParticleSystem.MinMaxCurve(main.startSpeed.constantMin * dashLengthT,
                                            main.startSpeed.constantMax * dashLengthT);
            }
        }

        // Hands the body's move to the dash logic; the sprite tween below reads the body's
        // transform at each step and follows wherever it ends up.
        dashLogic.PerformToTargetPosition(destination, 0f, Ease.Linear, null);

        // Kills the previous dash's sprite tween so two tweens don't both set the sprite position.
        movementTween.Kill();

        // move sprite back
        spriteModel.transform.position = initialPos;
        // doing it this way because we can't use the underlying rigidbody.async move call
        float movementProgress = 0f;
        // Eases the sprite from the start point toward the body's live position with OutCubic in
        // the late update, ignoring time scale only if time was paused when the dash began.
        movementTween = DOTween.To(() => movementProgress, (float newVal) =>
        {
            movementProgress = newVal;
            spriteModel.transform.position = Vector3.Lerp(initialPos, rigidbody.transform.position, movementProgress);
        }, 1f, durationOverride ?? dashDuration).SetEase(Ease.OutCubic).SetUpdate(UpdateType.Late, Time.timeScale == 0f);

        // Reports the distance from the start to the computed destination, not to where the body
        // ends up.
        return new DashResult(Vector3.Distance(initialPos, destination));
    }

    public class DashResult
    {
        public float CoveredDistance { get; }

        public DashResult(float coveredDistance)
        {
            this.CoveredDistance = coveredDistance;
        }
    }
}
