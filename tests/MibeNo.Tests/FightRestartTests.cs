using System.Collections.Generic;
using System.Linq;
using EnemySequencesSystem;
using MibeNo.MovementSystems;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using ValvaZa.Tips;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// A fight restarted with the keys, back to its checkpoint: from the death screen, which shows a
    /// tip, and from the pause menu.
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

        [Fact]
        public void AfterADeathTheDeathScreenShowsATipAndItsRestartStartsTheFightAgain()
        {
            // The scene's one tip, given as TipsTests gives them.
            var tip = new TipDefinition();
            Set(tip, "localizedString", new LocalizedString("Tips", "Parry the red attacks"));
            Set(tip, "conditions", new List<TipCondition>());
            Set(Object.FindObjectOfType<TipsDefinitions>(), "tipsDefinitions", new List<TipDefinition> { tip });
            PlayUntilTheEnemyIsIn();

            // The player's entity tells of its death; the death screen lets keys in after half a second.
            Combat.Player.GetComponent<Player>().Entity.OnDied();
            RunFor(1f);
            DeathMenu deathMenu = GameplayManager.GetInstance().GameplayUI.DeathMenu;
            Assert.True(deathMenu.Shown);
            Assert.Equal("Parry the red attacks", Get<TextMeshProUGUI>(Get<DeathScreen>(deathMenu, "deathScreen"), "tipText").text);

            // Restart is the first button.
            Press("<Keyboard>/downArrow");
            Press("<Keyboard>/enter");
            Assert.False(deathMenu.Shown);
            AssertTheFightStartsAgain();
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
