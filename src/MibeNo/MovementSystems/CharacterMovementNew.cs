using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;

namespace MibeNo.MovementSystems
{
    /// <summary>
    /// Moves a capsule-shaped character by casting its capsule through the ground layer instead of
    /// leaving it to the physics simulation. Motion asked for with Move and pushes from AddForce
    /// are applied once a physics step: horizontal motion follows slopes, climbs low steps and
    /// slides along walls, gravity pulls the body down until it stands on ground, and an overlap
    /// left behind is pushed out. The body moves through its rigidbody. It also answers, without
    /// moving, whether a path is clear and where a straight motion or a dash would end.
    /// </summary>
    public class CharacterMovementNew : MonoBehaviour
    {
        [SerializeField] private Rigidbody rigidbody;
        [SerializeField] private CapsuleCollider capsuleCollider;
        [SerializeField] private LayerMask groundLayer;
        [SerializeField] private float gravityForce = 20f;
        [SerializeField] private float groundCheckDepth = 0.05f;
        [SerializeField] private float stepHeight = 0.3f;
        [SerializeField] private float stepAnticipation = 0.2f;
        [SerializeField] private float stepSubstepSize = 0.1f;
        [SerializeField] private int collisionSteps = 4;
        [SerializeField] private float skinWidth = 0.02f;
        /// <summary>
        /// How fast a push fades, per second: at 10 a push keeps about a third of its speed after
        /// 0.1 s.
        /// </summary>
        [SerializeField] private float forceDamping = 10f;
        /// <summary>
        /// Spacing of the points of a dash path.
        /// </summary>
        [SerializeField] private float dashPathStep = 0.25f;
        [SerializeField] private bool log;

        private readonly HashSet<Collider> ignoredColliders = new HashSet<Collider>();

        private Vector3 requestedMotion;
        private Vector3 forceVelocity;
        private Vector3 fallVelocity;

        private bool setUp;
        private GroundCheck groundCheck;
        private GravityFall gravityFall;
        private SlopeMovementCorrection slopeMovementCorrection;
        private StepCorrection stepCorrection;
        private MovementAlongSurface movementAlongSurface;
        private OverlapResolver overlapResolver;

        public Vector3 Position => Body != null ? Body.position : transform.position;

        private Rigidbody Body
        {
            get
            {
                SetUp();
                return rigidbody;
            }
        }

        /// <summary>
        /// Without a capsule there is nothing to cast, so motion is applied as asked and every
        /// path counts as clear.
        /// </summary>
        private bool CanCollide
        {
            get
            {
                SetUp();
                return capsuleCollider != null;
            }
        }

        private void Awake()
        {
            SetUp();
        }

        private void OnDisable()
        {
            // A disabled character keeps nothing queued that would jump it forward once enabled
            // again.
            requestedMotion = Vector3.zero;
            forceVelocity = Vector3.zero;
            fallVelocity = Vector3.zero;
        }

        private void FixedUpdate()
        {
            float deltaTime = Time.fixedDeltaTime;
            Vector3 motion = requestedMotion + forceVelocity * deltaTime;
            requestedMotion = Vector3.zero;
            forceVelocity *= Mathf.Exp(-forceDamping * deltaTime);
            if (forceVelocity.sqrMagnitude < 0.0001f)
            {
                forceVelocity = Vector3.zero;
            }

            Vector3 position = Position;
            Vector3 newPosition = WithIgnoredCollidersOff(() => CalculateStepPosition(position, motion, deltaTime));
            if (newPosition != position)
            {
                if (log)
                {
                    Debug.Log($"Character movement: {position} -> {newPosition}", this);
                }

                MoveBody(newPosition);
            }
        }

        /// <summary>
        /// Queues a displacement; it is applied, with collisions, at the next physics step. Ignored
        /// while disabled.
        /// </summary>
        public void Move(Vector3 motion)
        {
            if (!enabled)
            {
                return;
            }

            requestedMotion += motion;
        }

        /// <summary>
        /// Moves the body to a position already known to be reachable, such as a point of a dash
        /// path, at once.
        /// </summary>
        public void MoveToPosition(Vector3 position)
        {
            MoveBody(position);
        }

        /// <summary>
        /// Places the character at a position, dropping any queued motion, push and fall.
        /// </summary>
        public void PutAtPosition(Vector3 position)
        {
            Stop();
            fallVelocity = Vector3.zero;
            if (Body != null)
            {
                Body.position = position;
            }
            transform.position = position;
            Physics.SyncTransforms();
        }

        /// <summary>
        /// Drops the queued motion and any push still fading; falling goes on.
        /// </summary>
        public void Stop()
        {
            requestedMotion = Vector3.zero;
            forceVelocity = Vector3.zero;
        }

        /// <summary>
        /// Adds a push as a velocity that fades out over the following physics steps.
        /// </summary>
        public void AddForce(Vector3 force)
        {
            forceVelocity += force;
        }

        public bool IsClearPath(Vector3 direction, float maxDistance)
        {
            return IsClearPath(direction, maxDistance, groundLayer, out _);
        }

        public bool IsClearPath(Vector3 direction, float maxDistance, out float distance)
        {
            return IsClearPath(direction, maxDistance, groundLayer, out distance);
        }

        /// <summary>
        /// Sweeps the capsule from where the character stands along the direction. distance is how
        /// far it got before the first hit, or maxDistance when nothing was hit.
        /// </summary>
        public bool IsClearPath(Vector3 direction, float maxDistance, int layerMask, out float distance)
        {
            distance = maxDistance;
            if (maxDistance <= 0f || direction == Vector3.zero || !CanCollide)
            {
                return true;
            }

            var hit = FindFirstHit(Position, direction.normalized, maxDistance, layerMask, null);
            if (hit.HasValue)
            {
                distance = hit.Value.distance;
                return false;
            }

            return true;
        }

        public StraightMotionResult SimulateStraightMotion(Vector3 direction, float maxDistance)
        {
            return SimulateStraightMotion(Position, direction, maxDistance);
        }

        public StraightMotionResult SimulateStraightMotion(Vector3 startPosition, Vector3 direction, float maxDistance)
        {
            return SimulateStraightMotion(startPosition, direction, maxDistance, new StraightMotionConfig());
        }

        /// <summary>
        /// Where the character would end if it went straight along the direction, on the ground
        /// plane, for at most maxDistance: it climbs steps and follows slopes, and stops where a
        /// wall would turn it aside. Nothing is moved.
        /// </summary>
        public StraightMotionResult SimulateStraightMotion(Vector3 startPosition, Vector3 direction, float maxDistance, StraightMotionConfig config)
        {
            direction = direction.OnlyXZ().normalized;
            if (direction == Vector3.zero || maxDistance <= 0f)
            {
                return new StraightMotionResult(startPosition);
            }

            if (!CanCollide)
            {
                return new StraightMotionResult(startPosition + direction * maxDistance);
            }

            return WithIgnoredCollidersOff(() =>
            {
                if (config.DontMoveIfInWall && IsInWall(startPosition))
                {
                    return new StraightMotionResult(startPosition);
                }

                float distancePerStep = config.DistancePerStep > 0f ? config.DistancePerStep : maxDistance;
                Vector3 position = startPosition;
                float travelled = 0f;
                while (travelled < maxDistance)
                {
                    float stepDistance = Mathf.Min(distancePerStep, maxDistance - travelled);
                    Vector3 stepMotion = direction * stepDistance;

                    Vector3 raised = stepCorrection.CorrectPosition(position, stepMotion, out bool stepped);
                    float lift = raised.y - position.y;
                    position = movementAlongSurface.CalculatePosition(raised, stepMotion, groundLayer, out _, true, out bool stoppedByGround, out _);
                    if (stepped)
                    {
                        position = SettleDown(position, lift);
                    }

                    travelled += stepDistance;
                    if (stoppedByGround)
                    {
                        break;
                    }
                }

                return new StraightMotionResult(position);
            });
        }

        /// <summary>
        /// The path a dash along the direction would take, sliding along walls, as points spaced by
        /// the distance travelled. It always holds the start point; the last point is where the
        /// dash ends.
        /// </summary>
        public DashPath CalculateDashPath(Vector3 direction, float maxDistance)
        {
            Vector3 start = Position;
            var points = new List<(float distance, Vector3 position)> { (0f, start) };
            direction = direction.OnlyXZ().normalized;
            if (direction == Vector3.zero || maxDistance <= 0f)
            {
                return new DashPath(points, 0f);
            }

            if (!CanCollide)
            {
                points.Add((maxDistance, start + direction * maxDistance));
                return new DashPath(points, maxDistance);
            }

            float travelled = WithIgnoredCollidersOff(() =>
            {
                float step = dashPathStep > 0f ? dashPathStep : maxDistance;
                float remaining = maxDistance;
                float covered = 0f;
                Vector3 position = start;
                while (remaining > 0.0001f)
                {
                    float stepDistance = Mathf.Min(step, remaining);
                    remaining -= stepDistance;
                    Vector3 next = movementAlongSurface.CalculatePosition(position, direction * stepDistance);
                    float moved = Vector3.Distance(position, next);
                    // Blocked on every side: the dash ends here.
                    if (moved < 0.0001f)
                    {
                        break;
                    }

                    covered += moved;
                    position = next;
                    points.Add((covered, position));
                }

                return covered;
            });

            return new DashPath(points, travelled);
        }

        /// <summary>
        /// Where a straight dash along the direction stops: short of the first hit that counts, or
        /// after maxDistance. isHitValid decides which hits count; without it every hit does.
        /// </summary>
        public Vector3 CalculateDashDestination(Vector3 direction, float maxDistance, Func<RaycastHit, bool> isHitValid = null)
        {
            Vector3 start = Position;
            direction = direction.OnlyXZ().normalized;
            if (direction == Vector3.zero || maxDistance <= 0f)
            {
                return start;
            }

            if (!CanCollide)
            {
                return start + direction * maxDistance;
            }

            var hit = FindFirstHit(start, direction, maxDistance, groundLayer, isHitValid);
            float distance = hit.HasValue ? Mathf.Max(0f, hit.Value.distance - skinWidth) : maxDistance;
            return start + direction * distance;
        }

        /// <summary>
        /// The character's own movement and queries pass through these colliders until they are
        /// unignored, and the engine lets them pass through each other.
        /// </summary>
        public void IgnoreColliders(params Collider[] colliders)
        {
            foreach (var collider in colliders.Where(x => x != null))
            {
                ignoredColliders.Add(collider);
                if (CanCollide)
                {
                    Physics.IgnoreCollision(capsuleCollider, collider, true);
                }
            }
        }

        public void UnignoreColliders(params Collider[] colliders)
        {
            foreach (var collider in colliders.Where(x => x != null))
            {
                ignoredColliders.Remove(collider);
                if (CanCollide)
                {
                    Physics.IgnoreCollision(capsuleCollider, collider, false);
                }
            }
        }

        private void SetUp()
        {
            if (setUp)
            {
                return;
            }

            setUp = true;
            if (rigidbody == null)
            {
                rigidbody = GetComponent<Rigidbody>();
            }
            if (capsuleCollider == null)
            {
                capsuleCollider = GetComponent<CapsuleCollider>();
            }
            if (capsuleCollider == null)
            {
                return;
            }

            groundCheck = new GroundCheck(capsuleCollider, groundCheckDepth, groundLayer);
            gravityFall = new GravityFall(groundCheck, gravityForce);
            slopeMovementCorrection = new SlopeMovementCorrection(groundCheck);
            stepCorrection = new StepCorrection(capsuleCollider, stepHeight, stepAnticipation, stepSubstepSize, groundLayer);
            movementAlongSurface = new MovementAlongSurface(capsuleCollider, groundLayer, collisionSteps, skinWidth)
            {
                LogEnabled = () => log
            };
            overlapResolver = new OverlapResolver(capsuleCollider, groundLayer, skinWidth);
        }

        /// <summary>
        /// One physics step: horizontal motion first (slope, step, walls), then the vertical part
        /// with gravity, then an overlap push-out.
        /// </summary>
        private Vector3 CalculateStepPosition(Vector3 position, Vector3 motion, float deltaTime)
        {
            if (!CanCollide)
            {
                return position + motion;
            }

            Vector3 horizontal = motion.OnlyXZ();
            if (horizontal != Vector3.zero)
            {
                horizontal = slopeMovementCorrection.CorrectMotion(position, horizontal);
                Vector3 raised = stepCorrection.CorrectPosition(position, horizontal, out bool stepped);
                float lift = raised.y - position.y;
                position = movementAlongSurface.CalculatePosition(raised, horizontal);
                if (stepped)
                {
                    position = SettleDown(position, lift);
                }
            }

            fallVelocity = gravityFall.AdjustVelocity(position, fallVelocity);
            Vector3 vertical = Vector3.up * (motion.y + fallVelocity.y * deltaTime);
            if (vertical != Vector3.zero)
            {
                Vector3 beforeVertical = position;
                position = movementAlongSurface.CalculatePosition(position, vertical);
                // Landing on ground ends the fall even before the next ground check.
                if (vertical.y < 0f && position.y - beforeVertical.y > vertical.y + 0.0001f)
                {
                    fallVelocity = Vector3.zero;
                }
            }

            return overlapResolver.Resolve(position);
        }

        /// <summary>
        /// Lowers a position back onto ground after a step lift, by at most the lift: onto the step
        /// that was climbed, or back to the old height where there was none. With no ground within
        /// reach the position stays as it is.
        /// </summary>
        private Vector3 SettleDown(Vector3 position, float maxDrop)
        {
            var dimensions = PhysicsUtils.GetDimensionsAt(capsuleCollider, position);
            if (PhysicsUtils.CapsuleDimensionsCast(dimensions, Vector3.down, out RaycastHit hit, maxDrop, groundLayer, QueryTriggerInteraction.Ignore))
            {
                return position + Vector3.down * Mathf.Max(0f, hit.distance - skinWidth);
            }

            return position;
        }

        private bool IsInWall(Vector3 position)
        {
            var dimensions = PhysicsUtils.GetDimensionsAt(capsuleCollider, position);
            return PhysicsUtils.CapsuleDimensionsOverlap(dimensions, groundLayer, QueryTriggerInteraction.Ignore)
                .Any(x => x != capsuleCollider && !ignoredColliders.Contains(x));
        }

        private RaycastHit? FindFirstHit(Vector3 start, Vector3 direction, float maxDistance, int layerMask, Func<RaycastHit, bool> isHitValid)
        {
            var dimensions = PhysicsUtils.GetDimensionsAt(capsuleCollider, start);
            var hits = Physics.CapsuleCastAll(dimensions.Point1, dimensions.Point2, dimensions.Radius, direction, maxDistance, layerMask, QueryTriggerInteraction.Ignore)
                .Where(x => x.collider != capsuleCollider && !ignoredColliders.Contains(x.collider))
                .Where(x => isHitValid == null || isHitValid(x))
                .OrderBy(x => x.distance)
                .ToList();

            return hits.Count > 0 ? hits[0] : (RaycastHit?)null;
        }

        private void MoveBody(Vector3 position)
        {
            if (Body != null)
            {
                Body.MovePosition(position);
            }
            else
            {
                transform.position = position;
            }
        }

        /// <summary>
        /// The casts of the movement pieces take no filter, so the ignored colliders are switched
        /// off while they run and switched back on after.
        /// </summary>
        private T WithIgnoredCollidersOff<T>(Func<T> query)
        {
            ignoredColliders.RemoveWhere(x => x == null);
            var switchedOff = ignoredColliders.Where(x => x.enabled).ToList();
            foreach (var collider in switchedOff)
            {
                collider.enabled = false;
            }

            try
            {
                return query();
            }
            finally
            {
                foreach (var collider in switchedOff)
                {
                    collider.enabled = true;
                }
            }
        }

        /// <summary>
        /// How a straight motion is simulated. DontMoveIfInWall keeps a start inside a wall where it
        /// is; DistancePerStep splits the motion into steps of that length, so steps and slopes
        /// along the way are met (zero or less: one step).
        /// </summary>
        public class StraightMotionConfig
        {
            public bool DontMoveIfInWall { get; set; }
            public float DistancePerStep { get; set; } = 0.25f;
        }

        public class StraightMotionResult
        {
            public Vector3 Destination { get; }

            public StraightMotionResult(Vector3 destination)
            {
                Destination = destination;
            }
        }
    }
}
