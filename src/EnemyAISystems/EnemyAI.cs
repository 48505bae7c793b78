/*
 * Steers one enemy each frame toward a destination along a smoothed NavMesh path while it faces
 * the player, using walk or run movement actions. A repeating action recomputes the path every
 * 0.1–0.15 s. UpdatePath writes path and smoothedOutPath, and HandleMovement reads them on later
 * frames, so movement follows a path that may be one interval old. Destination flows the other
 * way: HandleMovement stores it and the next UpdatePath uses it. The NavMeshAgent never moves the
 * transform; it is only warped to it so NavMesh queries match the body's real position.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NWaves.Utils;
using SaintsField.AiNavigation;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.AI;
using Utility;

namespace EnemyAISystems
{
	public class EnemyAI : MonoBehaviour
	{
		/// <summary>
		/// Resolved through the provider on every access; only the player's position is read from
		/// it.
		/// </summary>
		[SerializeField] private ValueProvider<CombatManager> combatManagerProvider;
		[SerializeField] private CharacterMovement characterMovement;
		[SerializeField] private CharacterDirection characterDirection;
		[SerializeField] private Balance balance;
		[SerializeField] private NavMeshAgent navMeshAgent;
		[SerializeField] private LayerMask enemiesLayer;
		/// <summary>
		/// Removed from path queries with AllAreas &amp; ~mask, so computed paths avoid these
		/// areas; IsOnHazard compares sampled masks against it.
		/// </summary>
		[SerializeField, NavMeshArea] private int navMeshHazardsLayerMask; 

		[SerializeField] private EnemyController owner;

		[SerializeField] private MovementAction runAction;
		[SerializeField] private MovementAction walkAction;
		
		[field: SerializeField] public AggressionLevel AggressionLevel { get; private set; }

		private NavMeshPath path;
		private Vector3[] smoothedOutPath;
		private Vector3 destination;
		
		/// <summary>
		/// Null until SetTargetDestination is called; while null the destination is the owner's own
		/// position, so the enemy holds its ground.
		/// </summary>
		private Vector3? targetDestination;

		private CombatManager CombatManager => combatManagerProvider.Result.GetValue();
		
		public bool MovementEnabled { get; private set; } = true;
		public bool Enabled { get; private set; } = true;
		public bool UseSecondaryAIGroup { get; set; }
		public bool ParticipateInCombat { get; set; } = true;
		public bool MarkedInterrupted { get; set; }
		public float PreferredAngleOffset { get; set; }
		public float PreferredDistanceOffset { get; set; }
		public bool IsBoss { get; set; }
		
		[SerializeField, Space] private float smoothingStep1 = 0.1f;
		[SerializeField] private float smoothingStep2 = 0.1f;
		[SerializeField] private float smoothingDistanceDiscard = 0.05f;

		/// <summary>
		/// Kept as a field so the gizmo can draw the last direction chosen.
		/// </summary>
		private Vector2 finalMovementDir;

		private RepeatingAction pathUpdateAction;

		private bool running;

		private void Awake()
		{
			path = new NavMeshPath();
			// Starts empty so HandleMovement and gizmos see "no path" before the first UpdatePath.
			smoothedOutPath = new Vector3[0];    
			// The interval comes from a function returning a random value between 0.1 and 0.15
			// seconds.
			pathUpdateAction = new RepeatingAction(UpdatePath, () => Random.Range(0.1f, 0.15f));
		}

		private void Start()
		{
			// With all three updates off, the agent neither moves nor rotates the transform;
			// HandleMovement warps it to the transform instead.
			navMeshAgent.updateRotation = navMeshAgent.updateUpAxis = navMeshAgent.updatePosition = false;

			// Both loops never exit; they end only when Unity stops this component's coroutines.
			StartCoroutine(UpdateAngleOffsetCoro());
			StartCoroutine(UpdateDistanceOffsetCoro());
		}

		private void OnDrawGizmos()
		{
			if (!Application.isPlaying) return;
			
			Gizmos.color = Color.blue; 
			for (int i = 0; i < smoothedOutPath.Length - 1; i++)
				Gizmos.DrawLine(smoothedOutPath[i], smoothedOutPath[i + 1]);
			
			Gizmos.color = Color.blue;
			Gizmos.DrawSphere(destination, 0.1f);
			
			Gizmos.color = Color.red;
			Gizmos.DrawRay(transform.position, finalMovementDir.TopDown2DTo3D());
		}

		private void Update()
		{
			if (!Enabled)
				return;

			// A zero movement is still sent each frame so the walk action is told to stand.
			if (MovementEnabled)
				 HandleMovement();
			else
				walkAction.Perform(Vector2.zero, Vector2.zero);

			// Paths keep updating while movement is disabled, but not while the AI is disabled.
			pathUpdateAction.Update(Time.deltaTime);
		}

		public void EnableMovement() => MovementEnabled = true;

		public void DisableMovement() => MovementEnabled = false;

		public void Enable() => Enabled = true;

		public void Disable() => Enabled = false;

		public void SetAggressionLevel(AggressionLevel agressionLevel)
			=> AggressionLevel = agressionLevel;
		
		public void SetTargetDestination(Vector3 targetDestination) => this.targetDestination = targetDestination; 

		private void HandleMovement()
		{
			// Off balance overrides every aggression level with a zero move.
			if (balance.OffBalance)
			{
				walkAction.Perform(Vector2.zero, Vector2.zero);
				return;
			}
			
			switch (AggressionLevel)
			{
				// MOVEMENT
				case AggressionLevel.StandStill:
					// Points from the owner to the player on the XZ plane and is passed as the
					// facing direction with no movement.
					var awayFromPlayerDir = (CombatManager.Player.transform.position - owner.transform.position).TopDown3DTo2D();
					walkAction.Perform(Vector2.zero, awayFromPlayerDir.normalized);
					break;
				
				default:
					// Stored in the field because UpdatePath, not this method, computes the route
					// to it.
					destination = targetDestination.HasValue ? targetDestination.Value : owner.transform.position;

					var targetDir = CombatManager.Player.transform.position - transform.position;
					var playerDir = targetDir.normalized.TopDown3DTo2D().normalized;
					
					// Keeps the agent on the transform's position, since its own position updates
					// are off.
					navMeshAgent.Warp(transform.position);

					var straightMovementDir = Vector2.zero;
					// Index 0 is where the path started and index 1 is the next point, so this
					// heads along the first segment; with fewer than two points the enemy does not
					// move.
					if (smoothedOutPath.Length >= 2)
					{
						straightMovementDir = (smoothedOutPath[1] - smoothedOutPath[0]).TopDown3DTo2D().normalized;
					}
					
					finalMovementDir = straightMovementDir;

					var dirToNavMesh = destination - transform.position;
					// Within 0.5 units of the destination, it stops and only turns to the player.
					if (dirToNavMesh.magnitude < 0.5f)
					{
						walkAction.Perform(Vector2.zero, playerDir);
						break;
					}
					
					float desiredDistanceFromPlayer = AggressionLevel switch
					{
						AggressionLevel.CloseDistance => 4f,
						AggressionLevel.MediumDistance => 5f,
						AggressionLevel.LongDistance => 10f,
						_ => 5f
					};
					
					// Length of the path from the last UpdatePath, not one computed this frame.
					float pathLength = NavigationUtility.CalculateLength(path);
					
					// A ±0.5 band around the desired distance: for CloseDistance (4) running turns
					// on above 4.5, off below 3.5, and keeps its value in between.
					if (pathLength > desiredDistanceFromPlayer + 0.5f)
						running = true;
					else if (pathLength < desiredDistanceFromPlayer - 0.5f)
						running = false;
					running = false;

					switch (AggressionLevel)
					{
						case AggressionLevel.CloseDistance:
						case AggressionLevel.MediumDistance:
							if (running)
								runAction.Perform(finalMovementDir, (finalMovementDir + playerDir).normalized);
							else
								walkAction.Perform(finalMovementDir, playerDir);
							break;
						default:
							walkAction.Perform(finalMovementDir, playerDir);
							break;
					}
					
					break;
			}
		}

		public bool IsOnHazard()
		{
			// Returns false when the owner is not within 0.1 units of any NavMesh area.
			if (NavMesh.SamplePosition(owner.transform.position, out NavMeshHit hit, 0.1f, NavMesh.AllAreas))
				return hit.mask == navMeshHazardsLayerMask;
			return false;
		}
		
		private void UpdatePath()
		{
			if (!navMeshAgent.enabled || !navMeshAgent.isOnNavMesh)
				return;

			if (IsOnHazard())
			{
				// If no non-hazard point lies within 2.5 units, there is no escape target and the
				// enemy stands still.
				if (!NavMesh.SamplePosition(owner.transform.position, out var hit, 2.5f, NavMesh.AllAreas & ~navMeshHazardsLayerMask))
				{
					smoothedOutPath = new Vector3[] { };
					return;
				}
				// Pushes the target 0.15 units past the nearest safe point, away from the enemy,
				// so it lands inside the safe area rather than on its edge.
				var directionToClosestNonHazardPoint = hit.position - transform.position;
				smoothedOutPath = new[] {transform.position, hit.position + directionToClosestNonHazardPoint.normalized * 0.15f };
				return;
			}

			NavMesh.CalculatePath(owner.transform.position, destination, NavMesh.AllAreas & ~navMeshHazardsLayerMask, path);

			if (path.status != NavMeshPathStatus.PathInvalid)
			{
				var points = new List<Vector3>(path.corners);

				// A partial path shorter than 1 unit counts as no path.
				if (path.status == NavMeshPathStatus.PathPartial && NavigationUtility.CalculateLength(path) < 1f)
				{
					smoothedOutPath = new Vector3[] { };
					return;
				}
				
				// Sweeps a 0.75-radius capsule along each segment looking for other enemies; the
				// first live blocker found causes one detour or cut, and all scanning stops for
				// this update.
				if (points.Count >= 2)
				{
					bool changed = false;
					for (int i = 0; i < points.Count - 1; i++)
					{
						bool lastSegment = i == points.Count - 2;
						
						var segmentStart = points[i];
						var segmentEnd = points[i + 1];
						var segmentDir = segmentEnd - segmentStart;
						var hits = Physics.CapsuleCastAll(segmentStart,
							segmentStart + Vector3.up,
							0.75f,
							segmentDir.normalized,
							segmentDir.magnitude,
							enemiesLayer);
						
						foreach (var hit in hits)
						{
							if (hit.rigidbody == null)
								continue;
							
							var dir = hit.rigidbody.position - segmentStart;
							
							// Skips enemies behind the segment's start.
							if (Vector3.Dot(segmentDir, dir) < 0)
								continue;
							
							var enemy = hit.rigidbody.GetComponent<EnemyController>();

							if (enemy == null || enemy == owner)
								continue;
							
							if (enemy.Entity.CurrentHealth <= 0)
								continue;
							
							// On the last segment, enemies beyond the destination are ignored.
							if (lastSegment && Vector3.Distance(segmentStart, hit.rigidbody.position) > segmentDir.magnitude)
								continue;
							
							// An enemy within 0.75 of the destination ends the hit scan with the
							// path unchanged.
							if (lastSegment && Vector3.Distance(enemy.transform.position, segmentEnd) < 0.75f)
								break;
							
							// Horizontal direction perpendicular to the segment, used to place
							// side-step points.
							var secondSegmentDir = Vector3.Cross(segmentDir.normalized, Vector3.up);
							var potentialNewPathPoints = new List<(Vector3, float)>();

							// A candidate is kept only if it lies within 0.2 of the NavMesh and no
							// NavMesh edge separates it from the blocker. Score = multiplier ×
							// Lerp(0.5, 1, 1/cost) × Clamp01(1 − dist/5); for example, multiplier
							// 1.25, cost 1 and distance 1 give 1.25 × 1 × 0.8 = 1.0.
							void TryAddPoint(Vector3 position, float priorityMultiplier)
							{
								if (NavMesh.SamplePosition(position,
									    out NavMeshHit navMeshHit,
									    0.2f,
									    NavMesh.AllAreas) &&
								    !NavMesh.Raycast(enemy.transform.position, position, out _,
									    NavMesh.AllAreas))
								{
									// For a single-bit mask, log2 yields the area index, e.g. mask
									// 8 gives area 3.
									var cost = NavMesh.GetAreaCost(Mathf.RoundToInt(Mathf.Log(navMeshHit.mask, 2f)));
									
									var dist = Vector3.Distance(position, MathUtility.GetClosestPointOnFiniteLine(position,
											segmentStart, segmentEnd));

									potentialNewPathPoints.Add((position, priorityMultiplier *
									                                      Mathf.Lerp(0.5f, 1f, 1f / cost) *
									                                      Mathf.Clamp01(1 - dist / 5f)));
								}
							}
							
							// Two points on each side; the wider 1.75-unit offsets get the higher
							// 1.25 weight.
							TryAddPoint(enemy.transform.position + secondSegmentDir * 1.75f, 1.25f);
							TryAddPoint(enemy.transform.position - secondSegmentDir * 1.75f, 1.25f);
							TryAddPoint(enemy.transform.position + secondSegmentDir * 1.5f, 1f);
							TryAddPoint(enemy.transform.position - secondSegmentDir * 1.5f, 1f);

							bool found = false;
							// The best-scored candidate not occupied by another enemy capsule is
							// inserted right after the segment start.
							foreach (var possiblePoint in potentialNewPathPoints.OrderByDescending(x => x.Item2))
							{
								if (NavMesh.SamplePosition(possiblePoint.Item1,
									    out var hitt,
									    0.2f,
									    NavMesh.AllAreas) &&
								    !Physics.CheckCapsule(possiblePoint.Item1,
									    possiblePoint.Item1 + Vector3.up,
									    0.75f,
									    enemiesLayer))
								{
									points.Insert(i + 1, possiblePoint.Item1);
									found = true;
									break;
								}
							}
							
							if (!found)
							{
								// With no free side, the path ends 1 unit short of the blocker
								// along this segment, never behind its start; e.g. hit distance 3
								// gives a point 2 units in.
								var newFinalPoint = segmentStart + segmentDir.normalized * Mathf.Max(hit.distance - 1f, 0f);
								points = points.Take(i + 1).Append(newFinalPoint).ToList();
							}
							changed = true;
							break;
						}

						if (changed)
							break;
					}
				}
				
				// Only the first corner is smoothed; later corners stay sharp.
				smoothedOutPath = new PathSmoothing().SmoothOutFirstCorner(points.ToArray(), smoothingStep1,
					smoothingStep2, smoothingDistanceDiscard);
			}
			else
			{
				// An invalid path leaves the enemy with no movement direction.
				smoothedOutPath = new Vector3[] {};
			}
		}

		private IEnumerator UpdateAngleOffsetCoro()
		{
			while (true)
			{
				PreferredAngleOffset = Random.Range(-20f, 20f);
				yield return new WaitForSeconds(Random.Range(0.25f, 1.25f));
			}
		}
		
		private IEnumerator UpdateDistanceOffsetCoro()
		{
			while (true)
			{
				PreferredDistanceOffset = Random.Range(-0.25f, 0.25f);
				yield return new WaitForSeconds(Random.Range(0.25f, 1f));
			}
		}
	}
}
