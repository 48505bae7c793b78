/*
 * Tests the player and enemies against an attack shape in a top-down 2D frame oriented by the
 * user's forward direction. For the player, both the start and the end of any registered movement
 * are tested, which separates a clean hit from an evasion. An evasion is folded into an attack
 * result by appending a target hit for the player.
 */
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;

public class AreaAttackLogic : MonoBehaviour
{
    [SerializeField] GameObject user;
    [SerializeField] ValueProvider<CombatManager> combatManagerProvider;
    CombatManager CombatManager => combatManagerProvider.Result.GetValue();

    public bool PlayerInAttackArea(ColliderAttackShape attackShape, out bool evadedAttack)
    {
        var playerHitCheck = CheckPlayerHit(attackShape);

        // Evasion means the player crossed the area boundary during the movement, in either
        // direction.
        evadedAttack = playerHitCheck.StartedInArea != playerHitCheck.EndedInArea;

        // A hit needs the player inside at both ends.
        return playerHitCheck.StartedInArea && playerHitCheck.EndedInArea;
    }

    public PlayerHitCheck CheckPlayerHit(ColliderAttackShape attackShape)
    {
        var playerRotation = SpaceUtils.TopDown3DTo2D(user.transform.forward);

        // With no registered movement, start and end both use the current position, so evasion is
        // always false.
        var playerStart =
            CombatManager.RegisteredPlayerMovement?.StartPosition ?? CombatManager.Player.transform.position;
        var startedInArea = attackShape.CheckPoint(playerStart, playerRotation);

        var playerEnd = CombatManager.RegisteredPlayerMovement?.EndPosition ?? CombatManager.Player.transform.position;
        var endedInArea = attackShape.CheckPoint(playerEnd, playerRotation);

        return new PlayerHitCheck(startedInArea, endedInArea);
    }

    public class PlayerHitCheck
    {
        public bool StartedInArea { get; }
        public bool EndedInArea { get; }

        public PlayerHitCheck(bool startedInArea, bool endedInArea)
        {
            StartedInArea = startedInArea;
            EndedInArea = endedInArea;
        }
    }


    public IReadOnlyList<EnemyController> GetHitEnemies(ColliderAttackShape attackShape)
    {
        var hitEnemies = new List<EnemyController>();
        // Enemies at zero health or below are skipped.
        foreach (var enemy in CombatManager.RegisteredEnemies.Where(x => x.Entity.CurrentHealth > 0))
        {
            if (attackShape.CheckPoint(enemy.transform.position, SpaceUtils.TopDown3DTo2D(user.transform.forward)))
            {
                hitEnemies.Add(enemy);
            }
        }

        return hitEnemies;
    }

    public AttackHit.Result CreateAttackResultBasedOnEvasion(Entity playerEntity, AttackHit.Result sourceAttackResult)
    {
        var response = new AttackResponse(playerEntity.gameObject, (_) => true);

        TargetHit playerHit = new TargetHit(playerEntity, response, true, false, false, false);

        // The new result keeps the source hits with the player's hit appended, and carries over
        // the executed targets and damage flag.
        return new AttackHit.Result(user,
            sourceAttackResult.TargetHits.Append(playerHit).ToList(),
            sourceAttackResult.ExecutedTargets,
            sourceAttackResult.DealDamage);
    }
}
