using System.Linq;
using EnemySequencesSystem;
using MibeNo.MovementSystems;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// Beat-window combat in a fight of the host's scene: the player's light attack (the gamepad's
    /// attack button, aimed with the stick) hits the enemy its target detection finds in front, and
    /// an enemy's light attack, whose dash finds the player, takes the player's health unless the
    /// player parries or dodges on its beat (a death in a fight is in FightRestartTests).
    /// </summary>
    public class CombatTests : FightTest
    {
        private Entity PlayerHealth => Combat.Player.GetComponent<Player>().Entity;

        [Fact]
        public void ALightAttackOnTheBeatHitsTheEnemyInFrontAndNothingElsewhere()
        {
            PlayFight(Group(Enemy(Action<WaitSequenceActionDefinition>())));
            EnemyController enemy = RunUntilEnemies(1).Single();
            RunBeats(2);
            Vector3 toEnemy = enemy.transform.position - Combat.Player.transform.position;

            AttackOnBeat(-toEnemy);
            Assert.Empty(Closes.Last(x => x.PlayerAttackResult != null).PlayerAttackResult.TargetHits);
            Assert.Equal(3, enemy.Entity.CurrentHealth);

            AttackOnBeat(enemy.transform.position - Combat.Player.transform.position);
            Assert.Same(enemy.Entity, Assert.Single(Closes.Last(x => x.PlayerAttackResult != null).PlayerAttackResult.TargetHits).Entity);
            Assert.Equal(2, enemy.Entity.CurrentHealth);
            Assert.Empty(Errors);
        }

        /// <summary>
        /// A crate of the arena (a destructible object, its model blank) in front of the player
        /// breaks under a light attack on the beat, and with it the crate aside that the two list
        /// as connected to each other; the fight's enemy stands behind.
        /// </summary>
        [Fact]
        public void ALightAttackOnTheBeatBreaksTheCrateInFrontAndTheOneConnectedToIt()
        {
            Transform arena = Level.GetComponentInChildren<Arena>(true).transform;
            DestructibleObject front = Child(arena, "Crate", typeof(BoxCollider), typeof(MeshRenderer), typeof(DestructibleObject)).GetComponent<DestructibleObject>();
            DestructibleObject aside = Child(arena, "Crate aside", typeof(BoxCollider), typeof(MeshRenderer), typeof(DestructibleObject)).GetComponent<DestructibleObject>();
            front.transform.localPosition = new Vector3(0, 0.5f, 2);
            aside.transform.localPosition = new Vector3(4, 0.5f, 2);
            Wire(front.gameObject);
            Wire(aside.gameObject);
            Set(front, "connectedDestructibles", new[] { aside });
            Set(aside, "connectedDestructibles", new[] { front });
            PlayFight(new[] { Group(StandingEnemy()) }, new[] { new Vector3(0, 0, -3) });
            RunUntilEnemies(1);
            Assert.NotNull(Object.FindObjectOfType<DestructibleObject>());

            AttackOnBeat(Vector3.forward);

            Assert.Null(Object.FindObjectOfType<DestructibleObject>());
            Assert.Empty(Errors);
        }

        /// <summary>
        /// Left shift held from a beat charges the heavy attack (its timing slider, lines of two
        /// points, shows over the player); let go halfway to the next beat, it is released off the
        /// beat with no miss (the miss would end the flow streak).
        /// </summary>
        [Fact]
        public void AHeavyAttackReleasedBetweenTheBeatsCountsNoMiss()
        {
            PlayFight(Group(Enemy(Action<WaitSequenceActionDefinition>())));
            RunUntilEnemies(1);
            RunBeats(1);
            Player player = Combat.Player.GetComponent<Player>();
            int misses = 0;
            player.PlayerInteractions.OnOffBeatInteraction += _ => misses++;

            TimedEvent beat = Game.RhythmContext.TimedEventsQueue.NextEvent;
            RunUntil(() => Game.RhythmContext.TimeContext.TimeAtFrameStart + 1f / 60f >= beat.TimeRange.TargetTime);
            InputSystem.FeedInput("<Keyboard>/leftShift", 1f);
            RunUntil(() => player.HeavyAttack.Prepared, 2f);
            double between = (beat.TimeRange.TargetTime + Game.RhythmContext.TimedEventsQueue.NextEvent.TimeRange.TargetTime) / 2;
            RunUntil(() => Game.RhythmContext.TimeContext.TimeAtFrameStart >= between, 2f);
            InputSystem.FeedInput("<Keyboard>/leftShift", 0f);
            RunBeats(1);

            Assert.False(player.HeavyAttack.Prepared);
            Assert.Equal(0, misses);
            Assert.Empty(Errors);
        }

        /// <summary>
        /// With the shot unlocked and no flow for it, Q on the beat shows the shortage over the
        /// player, and that beat's window and the next close as usual.
        /// </summary>
        [Fact]
        public void AShotWithoutTheFlowForItShowsTheShortageAndTheBeatsGoOn()
        {
            Set(Get<LevelConfig>(Level, "levelConfig"), "unlockShootAttack", true);
            PlayFight(Group(Enemy(Action<WaitSequenceActionDefinition>())));
            RunUntilEnemies(1);
            RunBeats(1);

            PressOnBeat("<Keyboard>/q");
            RunBeats(1);

            Assert.Contains(Combat.Player.GetComponentsInChildren<ParticleSystem>(), x => x.name == "No flow particles(Clone)");
            Assert.Empty(Errors);
        }

        /// <summary>
        /// On the keyboard and mouse, the light attack (a left click) strikes toward the point of the
        /// ground under the mouse: at the enemy on the player's left, then, with the mouse moved, at
        /// the one on the right.
        /// </summary>
        [Fact]
        public void ALeftClickOnTheBeatHitsTheEnemyUnderTheMouse()
        {
            EnemyDefinition[] enemies = { StandingEnemy(), StandingEnemy() };
            PlayFight(new[] { Group(new LevelConfig.SpawnCondition(), enemies, new[] { 0, 1 }) }, new[] { new Vector3(-2.5f, 0, 0), new Vector3(2.5f, 0, 0) });
            RunUntilEnemies(2);
            RunBeats(2);

            foreach (EnemyController enemy in Combat.RegisteredEnemies.OrderBy(x => Camera.main.WorldToScreenPoint(x.transform.position).x).ToList())
            {
                InputSystem.FeedInput("<Mouse>/position", (Vector2)Camera.main.WorldToScreenPoint(enemy.transform.position));
                PressOnBeat("<Mouse>/leftButton");
                Assert.Same(enemy.Entity, Assert.Single(Closes.Last(x => x.PlayerAttackResult != null).PlayerAttackResult.TargetHits).Entity);
            }
            Assert.Empty(Errors);
        }

        /// <summary>
        /// The enemy prepares its light attack on a window close and strikes on the next beat; the
        /// player parries (block), dodges (dash) or does nothing on that beat.
        /// </summary>
        [Theory]
        [InlineData("<Mouse>/rightButton", 5)]
        [InlineData("<Keyboard>/space", 5)]
        [InlineData(null, 4)]
        public void AnEnemyLightAttackTakesHealthUnlessParriedOrDodgedOnItsBeat(string response, int healthAfter)
        {
            PlayFight(Group(Enemy(Action<LightAttackSequenceActionDefinition>(), Action<WaitSequenceActionDefinition>())));
            RunUntil(() => Combat.RegisteredEnemyLightAttacks.Count > 0);

            if (response != null)
            {
                PressOnBeat(response);
            }
            else
            {
                RunBeats(1);
            }

            Assert.Equal(healthAfter, PlayerHealth.CurrentHealth);
            Assert.Empty(Errors);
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
