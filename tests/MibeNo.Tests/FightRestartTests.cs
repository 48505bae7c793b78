using System.Linq;
using EnemySequencesSystem;
using MibeNo.MovementSystems;
using TMPro;
using UnityEngine;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// A fight lost or restarted with the keys, back to its checkpoint: from the death screen, which
    /// shows a tip, and from the pause menu.
    /// </summary>
    public class FightRestartTests : FightTest
    {
        private EnemyController first;

        private void PlayUntilTheEnemyIsIn()
        {
            PlayFight(Group(Enemy(Action<WaitSequenceActionDefinition>())));
            first = RunUntilEnemies(1).Single();
        }

        /// <summary>
        /// The fight starts over: its enemy is gone and a new one comes in.
        /// </summary>
        private void AssertTheFightStartsAgain()
        {
            RunUntil(() => Combat.RegisteredEnemies.Count == 1 && Combat.RegisteredEnemies[0] != first);
            Assert.True(first == null);
            Assert.Empty(Errors);
        }

        /// <summary>
        /// The enemy's light attacks take the player's health, which the player doesn't answer; at
        /// none left the death screen shows one of the scene's tips for the first level.
        /// </summary>
        [Fact]
        public void AfterADeathTheDeathScreenShowsATipAndItsRestartStartsTheFightAgain()
        {
            PlayFight(Group(Enemy(Action<LightAttackSequenceActionDefinition>())));
            first = RunUntilEnemies(1).Single();
            Entity player = Combat.Player.GetComponent<Player>().Entity;
            RunUntil(() => player.CurrentHealth == 0, 20f * player.CurrentHealth);

            // The death screen lets keys in after half a second.
            RunFor(1f);
            DeathMenu deathMenu = GameplayManager.GetInstance().GameplayUI.DeathMenu;
            Assert.True(deathMenu.Shown);
            Assert.Contains(Get<TextMeshProUGUI>(Get<DeathScreen>(deathMenu, "deathScreen"), "tipText").text, new[] { "tip_beat", "tip_parry" });

            // Restart is the first button.
            Press("<Keyboard>/downArrow");
            Press("<Keyboard>/enter");
            Assert.False(deathMenu.Shown);
            AssertTheFightStartsAgain();
        }

        /// <summary>
        /// The death slows the music to a stop; the restart brings it back and lays out the coming
        /// beats again, with their half-beats.
        /// </summary>
        [Fact]
        public void AfterADeathAndItsRestartEachBeatHasOneHalfBeat()
        {
            PlayFight(Group(Enemy(Action<LightAttackSequenceActionDefinition>())));
            RunUntilEnemies(1);
            Entity player = Combat.Player.GetComponent<Player>().Entity;
            RunUntil(() => player.CurrentHealth == 0, 20f * player.CurrentHealth);
            RunFor(1f);

            Press("<Keyboard>/downArrow");
            Press("<Keyboard>/enter");

            var halfBeats = Game.RhythmContext.HalfBeatTimedEventsQueue.TimedEvents.Select(x => x.Beat);
            Assert.Equal(halfBeats.Distinct(), halfBeats);
            Assert.Empty(Errors);
        }

        [Fact]
        public void RestartToTheCheckpointFromThePauseMenuStartsTheFightAgain()
        {
            PlayUntilTheEnemyIsIn();

            // Escape pauses; with a checkpoint, its restart is the button below Continue.
            Press("<Keyboard>/escape", 1f);
            Press("<Keyboard>/downArrow");
            Press("<Keyboard>/downArrow");
            Press("<Keyboard>/enter");
            AssertTheFightStartsAgain();
        }
    }
}
