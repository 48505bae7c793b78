using System;
using MibeNo.MovementSystems;
using UnityEngine;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// An enemy light attack resolved by the combat manager against the player's response for the
    /// beat, as TimeWindowManager.OnWindowClose resolves it (PerformRegisteredLightAttacks with the
    /// player's AttackResponse). The whole window close is not built: it needs the player's heavy
    /// attack, parry success and the game manager. The enemy's hit is its AttackHit on the player,
    /// which is what EnemyLightAttack's MeleeAttackLogic runs once its dash found the player (the
    /// physics stand-in finds nobody).
    /// </summary>
    public class CombatTests : RhythmSceneTest
    {
        private CombatManager combatManager;
        private Entity playerHealth;
        private AttackHit enemyHit;
        private EnemyController enemy;

        private void BuildFight(bool inCombat)
        {
            GameObject managers = Inactive("Gameplay");
            var gameplayManager = managers.AddComponent<GameplayManager>();
            combatManager = managers.AddComponent<CombatManager>();
            Set(gameplayManager, "combatManager", combatManager);

            GameObject playerGo = Inactive("Player");
            var player = playerGo.AddComponent<Player>();
            playerHealth = playerGo.AddComponent<Entity>();
            Set(player, "Entity", playerHealth);
            Set(player, "CharacterMovement", playerGo.AddComponent<CharacterMovement>());
            Set(combatManager, "Player", playerGo);

            GameObject enemyGo = Inactive("Enemy");
            enemyGo.transform.position = new Vector3(0, 0, 2);
            enemy = enemyGo.AddComponent<EnemyController>();
            var enemyHealth = enemyGo.AddComponent<Entity>();
            var balance = enemyGo.AddComponent<Balance>();
            var dependencies = enemyGo.AddComponent<EnemyExternalDependencies>();
            enemyHit = enemyGo.AddComponent<AttackHit>();
            Set(dependencies, "combatManager", combatManager);
            Set(balance, "entity", enemyHealth);
            Set(enemy, "entity", enemyHealth);
            Set(enemy, "balance", balance);
            Set(enemy, "characterMovement", enemyGo.AddComponent<CharacterMovement>());
            Set(enemy, "combatManagerProvider", new ValueProvider<CombatManager> { Result = dependencies });
            Set(enemyHit, "attackType", AttackType.Light);
            Set(enemyHit, "User", enemyGo);

            managers.SetActive(true);
            playerGo.SetActive(true);
            enemyGo.SetActive(true);
            combatManager.CustomCombatInProgress = inCombat;
        }

        /// <summary>
        /// Registered on the beat before, as LightAttackSequenceAction does.
        /// </summary>
        private void RegisterEnemyLightAttack()
        {
            AttackHit.Result Hit(TimedEvent timedEvent, AttackResponse response) => enemyHit.PerformAttack(new[] { playerHealth }, timedEvent, response);
            combatManager.RegisterEnemyLightAttack(new TimeWindowEnemyLightAttack(enemy, 1f, 1.5f,
                (timedEvent, _, _, response, _) => Hit(timedEvent, response),
                (_, timedEvent, _, _, response, _) => Hit(timedEvent, response),
                _ => Array.Empty<IDestructibleObject>(),
                null));
        }

        /// <summary>
        /// The responses the player's timed actions give: a light block (ClashRelease's), a dodge
        /// (DashOrJump's), a heavy block, or none when the player did nothing on the beat.
        /// </summary>
        private AttackResponse Response(BlockType? blockType) => blockType is BlockType type
            ? new AttackResponse(playerHealth.gameObject, attackType => AttackBlockRelations.IsBlockTypeCorrect(attackType, type), dodge: type == BlockType.Dodge)
            : null;

        [Theory]
        [InlineData(BlockType.Light, true, 3)]
        [InlineData(BlockType.Dodge, true, 3)]
        [InlineData(BlockType.Heavy, false, 2)]
        [InlineData(null, false, 2)]
        public void AnEnemyLightAttackIsStoppedByTheRightResponseAndHitsOtherwise(BlockType? response, bool correct, int playerHealthAfter)
        {
            BuildFight(inCombat: true);
            RegisterEnemyLightAttack();

            var results = combatManager.PerformRegisteredLightAttacks(null, null, response != null, Response(response), 0d);

            TargetHit hit = Assert.Single(Assert.Single(results).TargetHits);
            Assert.Same(playerHealth, hit.Entity);
            Assert.Equal(correct, hit.CorrectResponse);
            Assert.Equal(playerHealthAfter, playerHealth.CurrentHealth);
            // The attack was for that beat only.
            Assert.Empty(combatManager.PerformRegisteredLightAttacks(null, null, false, null, 0d));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AHitOutsideCombatTakesNoHealth()
        {
            BuildFight(inCombat: false);
            RegisterEnemyLightAttack();

            combatManager.PerformRegisteredLightAttacks(null, null, false, null, 0d);

            Assert.Equal(3, playerHealth.CurrentHealth);
        }

        [Theory]
        [InlineData(AttackType.Light, BlockType.Light, true)]
        [InlineData(AttackType.Light, BlockType.Heavy, false)]
        [InlineData(AttackType.Heavy, BlockType.Heavy, true)]
        [InlineData(AttackType.Heavy, BlockType.Light, false)]
        [InlineData(AttackType.Shoot, BlockType.Light, true)]
        [InlineData(AttackType.Shoot, BlockType.Heavy, false)]
        [InlineData(AttackType.Unblockable, BlockType.Light, false)]
        [InlineData(AttackType.Unblockable, BlockType.Dodge, true)]
        [InlineData(AttackType.Sweep, BlockType.Jump, true)]
        [InlineData(AttackType.Sweep, BlockType.Dodge, false)]
        public void EachAttackTypeIsAnsweredOnlyByItsBlocks(AttackType attack, BlockType block, bool correct)
        {
            Assert.Equal(correct, AttackBlockRelations.IsBlockTypeCorrect(attack, block));
        }
    }
}
