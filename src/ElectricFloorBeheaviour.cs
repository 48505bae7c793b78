/*
 * Works out what an electric floor hits and controls a nav mesh modifier volume that covers it.
 * Awake sizes the volume from the electrocution box collider, adds padding, and disables it.
 * Trigger collects the enemy entities whose rigidbody position lies inside the area, and reports
 * whether the player's movement start and end points are inside.
 */
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.AI;
using Unity.AI.Navigation;
using UI.Sabotage.Gameplay;
using System;

public class ElectricFloorBeheaviour : MonoBehaviour
{
    [SerializeField]
    private Collider electrocutionArea;
    [SerializeField]
    private LayerMask hitLayers;
    [SerializeField]
    private NavMeshModifierVolume navMeshModifierVolume;

    public bool NavMeshModifierEnabled => navMeshModifierVolume.enabled;

    private void Awake()
    {
        // The cast throws InvalidCastException if the electrocution area is not a BoxCollider.
        navMeshModifierVolume.center = ((BoxCollider)electrocutionArea).center;
        // Adding 0.6 to each axis extends the volume 0.3 units beyond every face of the box.
        navMeshModifierVolume.size = ((BoxCollider)electrocutionArea).size + Vector3.one * 0.6f;

        navMeshModifierVolume.enabled = false;
    }

    public TriggerResult Trigger()
    {
        bool IsPointInside(Vector3 position)
        {
            // Tests a tiny sphere around the point against every layer, including triggers, so the
            // area is found whatever its layer or trigger setting.
            return Physics.OverlapSphere(position, 0.05f, Physics.AllLayers, QueryTriggerInteraction.Collide).Contains(electrocutionArea);
        }

        // Keeps colliders in hitLayers whose rigidbody is not tagged Player and removes duplicate
        // rigidbodies, since one body can own several colliders. It then keeps only bodies whose
        // position is inside the area and that carry an Entity.
        List<Entity> hitEntites = electrocutionArea.Overlap(hitLayers, QueryTriggerInteraction.Ignore)
            .Where(x => x.attachedRigidbody != null && !x.attachedRigidbody.CompareTag("Player"))
            .Select(x => x.attachedRigidbody)
            .Distinct()
            .Where(rigidbody => IsPointInside(rigidbody.position))
            .Select(x => x.GetComponent<Entity>())
            .Where(x => x != null)
            .ToList();

        Rigidbody playerRigidbody = GameplayManager.GetInstance().Player.Rigidbody;

        CombatManager combatManager = GameplayManager.GetInstance().CombatManager;
        // With no registered movement, both points are the player's current position, so a
        // standing player counts as inside at both start and end.
        Vector3 playerMovementStartPosition = combatManager.RegisteredPlayerMovement?.StartPosition ?? playerRigidbody.position;
        Vector3 playerMovementEndPosition = combatManager.RegisteredPlayerMovement?.EndPosition ?? playerRigidbody.position;

        return new TriggerResult(
            hitEntites,
            IsPointInside(playerMovementStartPosition),
            IsPointInside(playerMovementEndPosition)
        );
    }

    public void EnableNavMeshModifier()
    {
        navMeshModifierVolume.enabled = true;
    }

    public void DisableNavMeshModifier()
    {
        navMeshModifierVolume.enabled = false;
    }

    public class TriggerResult
    {
        public IReadOnlyList<Entity> HitEnemiesEntities { get; }
        public bool PlayerInOnMovementStart { get; }
        public bool PlayerInOnMovementEnd { get; }

        public TriggerResult(IReadOnlyList<Entity> hitEntites, bool playerInOnMovementStart, bool playerInOnMovementEnd)
        {
            HitEnemiesEntities = hitEntites;
            PlayerInOnMovementStart = playerInOnMovementStart;
            PlayerInOnMovementEnd = playerInOnMovementEnd;
        }
    }
}
