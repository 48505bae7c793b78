using System;
using System.Linq;
using MibeNo.MovementSystems;
using UnityEngine;
using ValvaZa.DiscoSamurai.Keychains.UnlockConditions;
using Xunit;
using static ChallengeHandler.CheckStatus;
using Object = UnityEngine.Object;

namespace MibeNo.Tests
{
    /// <summary>
    /// Keychain challenges (a level's unlock condition, checked by the ChallengeHandler on the
    /// level's stats), the keychains screen before a level, and a perk equipped through
    /// GameplayManager.SetKeychains.
    /// </summary>
    public class KeychainTests : ProfileWorldTest
    {
        /// <summary>
        /// A level holding a keychain and its condition, registered as GameManager.Start does.
        /// </summary>
        private static DefaultLevel ChallengeLevel(KeychainUnlockConditionType type, ChallengeHandler handler, out Keychain keychain)
        {
            var level = (DefaultLevel)BuildChapters(1)[0].GetLevels()[0];
            keychain = BuildConfig("challenge").Keychains[0];
            Set(level, "keychainToUnlock", keychain);
            Set(level.KeychainUnlockCondition, "unlockConditionType", type);
            level.KeychainUnlockCondition.GameStartRegisterUnlockCondition(level.KeychainToUnlock, level, handler);
            level.KeychainToUnlock.SetUnlockCondition(level.KeychainUnlockCondition);
            return level;
        }

        [Fact]
        public void ChallengeOfAReachedLevelUnlocksItsKeychainOnceWhenItsConditionIsMet()
        {
            var handler = new ChallengeHandler();
            var level = ChallengeLevel(KeychainUnlockConditionType.DontGetHit, handler, out var keychain);
            int unlocks = 0;
            keychain.OnUnlock += () => unlocks++;
            var cleanRun = new LevelStats();

            Assert.Equal(ChallengeNotAvailable, handler.CheckChallenge(level, cleanRun).Status);
            level.Unlocked = true;
            var result = handler.CheckChallenge(level, cleanRun);

            Assert.Equal(ChallengeSuccess, result.Status);
            Assert.Same(keychain, result.ChallengeKeychain);
            Assert.True(keychain.Unlocked);
            Assert.Equal(ChallengeNotAvailable, handler.CheckChallenge(level, cleanRun).Status);
            Assert.Equal(1, unlocks);
        }

        /// <summary>
        /// The keychains screen that the level select opens before a level once the first level
        /// holds a keychain (here one already won), as the host's scene plays it.
        /// </summary>
        [Fact]
        public void OnTheKeychainsScreenEnterEquipsTheHoveredKeychainAndSpaceStartsTheLevel()
        {
            EngineLoop.Boot(typeof(GameManager).Assembly);
            GameManager game = new MibeNo.Host.SceneBuilder().Build();
            Keychain keychain = BuildConfig("dash").Keychains[0];
            Set(game.GameConfig, "Keychains", new[] { keychain });
            // The one chapter opens every keychain slot.
            Set(game.GameConfig, "SlotsUnlockChapters", new[] { 1, 1, 1 });
            Set(Object.FindObjectsOfType<DefaultLevel>(true).Single(x => x.name == "Level 1"), "keychainToUnlock", keychain);
            RunFor(6f);
            keychain.Unlock();

            // Play, the chapter, the first level, then the first keychain hovered.
            foreach (string control in new[] { "downArrow", "downArrow", "enter", "enter", "enter", "rightArrow" })
            {
                Press("<Keyboard>/" + control, 0.5f);
            }
            Press("<Keyboard>/enter", 1f);
            Assert.Equal(keychain, Object.FindObjectOfType<KeychainsSlots>().Slots[0].Keychain);
            Assert.Null(Object.FindObjectOfType<GameplayManager>());

            Press("<Keyboard>/space", 2f);
            Assert.NotNull(Object.FindObjectOfType<GameplayManager>());
            Assert.Equal(new[] { keychain }, Profile.PlaythroughData.SelectedKeychains);
        }

        [Theory]
        [InlineData(KeychainUnlockConditionType.DontGetHit, "HitsReceived=1", false)]
        [InlineData(KeychainUnlockConditionType.DontParryAnyShoot, "PlayerParriedRangedAttacks=1", false)]
        [InlineData(KeychainUnlockConditionType.DontUseAnyPower, "ThrowPowerUses=1", false)]
        [InlineData(KeychainUnlockConditionType.KillAllRangedEnemiesUsingPistol, "SpawnedRangedEnemies=2,RangedEnemiesKilledWithPistol=1", false)]
        [InlineData(KeychainUnlockConditionType.KillAllRangedEnemiesUsingPistol, "SpawnedRangedEnemies=2,RangedEnemiesKilledWithPistol=2,PlayerParriedRangedAttacks=1", true)]
        [InlineData(KeychainUnlockConditionType.ReachComboStreak, "HighestComboStreak=14", false)]
        [InlineData(KeychainUnlockConditionType.ReachComboStreak, "HighestComboStreak=15", true)]
        [InlineData(KeychainUnlockConditionType.KickXEnemiesIntoTraffic, "EnemiesKilledByKickIntoTraffic=1", true)]
        [InlineData(KeychainUnlockConditionType.ParryMultipleAttacksAtOnceXTimes, "MultipleAttacksParriedAtOnce=1", true)]
        [InlineData(KeychainUnlockConditionType.StunXEnemiesUsingGongs, "EnemiesStunnedWithGong=4", true)]
        [InlineData(KeychainUnlockConditionType.KillXEnemiesUsingGrenades, "EnemiesKilledWithGrenades=4", true)]
        [InlineData(KeychainUnlockConditionType.ThrowXGrenadesBack, "GrenadesThrownBack=2", true)]
        [InlineData(KeychainUnlockConditionType.KillXEnemiesWithKickHazards, "EnemiesKilledByKickHazard=1", true)]
        [InlineData(KeychainUnlockConditionType.KillXEnemiesWithElectricFloor, "EnemiesKilledByElectricFloor=3", true)]
        [InlineData(KeychainUnlockConditionType.WinOptionalFight, "WonOptionalFight=1", true)]
        public void EachConditionJudgesTheStatItIsAbout(KeychainUnlockConditionType type, string stats, bool met)
        {
            var handler = new ChallengeHandler();
            var level = ChallengeLevel(type, handler, out var keychain);
            level.Unlocked = true;
            var levelStats = new LevelStats();
            foreach (var entry in stats.Split(','))
            {
                var stat = typeof(LevelStats).GetProperty(entry.Split('=')[0]).GetValue(levelStats);
                int value = int.Parse(entry.Split('=')[1]);
                if (stat is IntGameplayStat count)
                {
                    count.SetValue(value);
                }
                else
                {
                    ((BoolGameplayStat)stat).SetValue(value != 0);
                }
            }

            Assert.Equal(met ? ChallengeSuccess : ChallengeFailure, handler.CheckChallenge(level, levelStats).Status);
            Assert.Equal(met, keychain.Unlocked);
        }

        /// <summary>
        /// A new game in the host's scene: the second level's challenge (not getting hit) unlocks
        /// its keychain; in the third level the pause menu's Change keychains opens the keychains
        /// screen, where that keychain, left of the level's own, is equipped with Select and the
        /// choice confirmed with Start.
        /// </summary>
        [Fact]
        public void AKeychainAChallengeUnlockedIsEquippedFromThePauseMenuAndShownOnTheHudAndPauseScreen()
        {
            StartHost();
            GameManager game = GameManager.Instance;
            StartNewGame();
            CloseTheKeychainsTutorial();
            RunUntil(() => game.LevelsPlayer.CurrentLevel?.name == "Level 3");
            Keychain keychain = game.GameConfig.Keychains[0];
            GameplayUI ui = GameplayManager.GetInstance().GameplayUI;
            Assert.True(keychain.Unlocked);
            Assert.Equal("ExtraDashKeychain_name", Name(ui.KeychainUnlockUI, "keychainName"));

            Press("<Keyboard>/escape", 1f);
            for (int i = 0; i < 3; i++)
            {
                Press("<Keyboard>/downArrow");
            }
            Press("<Keyboard>/enter", 1f);
            Press("<Keyboard>/leftArrow");
            Press("<Keyboard>/enter");
            Press("<Keyboard>/space");

            Assert.Equal(new[] { keychain }, GameplayManager.GetInstance().CurrentKeychains);
            foreach (GameplayKeychainsUI list in new[] { Get<GameplayKeychainsUI>(ui, "keychainsUI"), Get<GameplayKeychainsUI>(Get<PauseScreen>(ui.GameplayMenu, "pauseScreen"), "gameplayKeychainsUI") })
            {
                Assert.Equal("ExtraDashKeychain_name", Name(Assert.Single(list.GetComponentsInChildren<GameplayUIKeychainItem>()), "keychainName"));
            }
            Assert.Empty(Errors);
        }

        /// <summary>
        /// In the third level of a new game, with the player down to one health point, the pause
        /// menu's Change keychains opens the keychains screen, where the low health keychain
        /// (eleven right of the level's own) is equipped with Select and the choice confirmed with
        /// Start; back on the pause menu, it is taken off the same way.
        /// </summary>
        [Fact]
        public void TheLowHealthKeychainRaisesTheDamageOfALowPlayerWhileItIsEquipped()
        {
            StartHost();
            StartNewGame();
            CloseTheKeychainsTutorial();
            RunUntil(() => GameManager.Instance.LevelsPlayer.CurrentLevel?.name == "Level 3");
            GameManager.Instance.GameConfig.Keychains.OfType<LowHealthDmgBoostKeychain>().Single().Unlock();
            Player player = GameplayManager.GetInstance().Player;
            // Out of a fight no damage is taken, so the health is taken down directly.
            player.Entity.Heal(1 - player.Entity.MaxHealth);
            Press("<Keyboard>/escape", 1f);
            for (int i = 0; i < 3; i++)
            {
                Press("<Keyboard>/downArrow");
            }
            void ToggleTheKeychain()
            {
                Press("<Keyboard>/enter", 1f);
                for (int i = 0; i < 11; i++)
                {
                    Press("<Keyboard>/rightArrow");
                }
                Press("<Keyboard>/enter");
                Press("<Keyboard>/space");
            }

            ToggleTheKeychain();
            Assert.Equal(player.HeavyAttack.InitialDamage + 1, Get<AttackHit>(player.HeavyAttack.Attack, "attackHit").Damage);

            ToggleTheKeychain();
            Assert.Equal(player.HeavyAttack.InitialDamage, Get<AttackHit>(player.HeavyAttack.Attack, "attackHit").Damage);
            Assert.Empty(Errors);
        }

        private static string Name(Component item, string text) =>
            Get<TMPro.TextMeshProUGUI>(item, text).GetComponent<UnityEngine.Localization.Components.LocalizeStringEvent>().StringReference.GetLocalizedString();

        [Fact]
        public void EquippedPerkChangesThePlayerUntilItIsTakenOff()
        {
            var player = new GameObject("Player").AddComponent<Player>();
            Set(player, "Dash", player.gameObject.AddComponent<PlayerDash>());
            var gameplayManager = new GameObject("GameplayLogic").AddComponent<GameplayManager>();
            Set(gameplayManager, "player", player);

            gameplayManager.SetKeychains(new Keychain[] { ScriptableObject.CreateInstance<ExtraDashKeychain>() });
            Assert.Equal(3, player.Dash.MaxCharges);

            gameplayManager.SetKeychains(Array.Empty<Keychain>());
            Assert.Equal(2, player.Dash.MaxCharges);
        }
    }
}
