/*
 * Tests how completing levels unlocks the next ones, opens keychain slots and marks the game
 * beaten, and how achievements count lifetime stats, finished chapters and unlocked keychains.
 * ProgressTests builds a GameManager on an inactive object, sets its config, chapters and levels
 * manager directly, then loads a fresh profile. AchievementTests subscribes a GameAchievements
 * instance to chapters, a levels player, a levels manager and the config's keychains, and keeps
 * the gameplay callback that the subscription hands back. Achievement results are read back from
 * PlayerPrefs under a prefixed key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using ValvaZa.Achievements;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// Level progression and keychain slots (GameManager.SetLevelCompleted, IsKeychainSlotUnlocked,
    /// DoesLevelUnlockKeychainSlot). The game manager's Awake and Start need the whole scene, so
    /// the state its Start leaves is set here: chapters numbered, main levels given to the levels
    /// manager, a new game's profile loaded.
    /// </summary>
    public class ProgressTests : ProfileWorldTest
    {
        private GameManager gameManager;
        private GameConfig config;

        private Level[] StartGame(params int[] levelsPerChapter)
        {
            // The returned array lists every level across the chapters in order, so StartGame(2,
            // 1, 2) puts the third chapter's first level at index 3.
            var chapters = BuildChapters(levelsPerChapter);
            config = BuildConfig();
            var go = new GameObject("GameManager");
            // The object never becomes active, so GameManager's Awake and Start never run; the
            // fields they would fill are set directly instead.
            go.SetActive(false);
            gameManager = go.AddComponent<GameManager>();
            var levelsManager = new GameObject("LevelsManager").AddComponent<LevelsManager>();
            levelsManager.SetLevels(Levels(chapters));
            Set(gameManager, "gameConfig", config);
            Set(gameManager, "levelsManager", levelsManager);
            Set(gameManager, "allChapters", chapters);
            Set(gameManager, "mainChapters", chapters);
            LoadProfile(0, BuildSaveSystem(), chapters, config, clean: true);
            return Levels(chapters);
        }

        [Fact]
        public void CompletingEachLevelInTurnUnlocksTheNextAcrossChaptersAndTheLastBeatsTheGame()
        {
            // Slots open in chapters 1, 3 and 5: the first level of the third chapter opens one.
            var levels = StartGame(2, 1, 2);
            var unlocked = new List<Level>();
            var slotOpeners = new List<Level>();
            gameManager.OnLevelUnlocked += unlocked.Add;
            // A slot opening is credited to the level unlocked just before it, so this relies on
            // OnLevelUnlocked firing ahead of OnKeychainSlotUnlocked for the same completion.
            gameManager.OnKeychainSlotUnlocked += () => slotOpeners.Add(unlocked.Last());

            foreach (var level in levels)
            {
                // Checked before every completion, including the last, so the game may count as
                // beaten only once the final level is done.
                Assert.False(Profile.BeatenGame);
                gameManager.SetLevelCompleted(level);
            }

            // Every level but the first is reported unlocked once, in order; the first never
            // appears because no completion comes before it.
            Assert.Equal(levels.Skip(1), unlocked);
            Assert.Equal(new[] { levels[3] }, slotOpeners);
            Assert.All(levels, x => Assert.True(x.Completed));
            Assert.True(Profile.BeatenGame);
        }

        [Fact]
        public void ReplayingACompletedLevelUnlocksNothingAgainAndDoesNotBeatTheGame()
        {
            var levels = StartGame(2);
            gameManager.SetLevelCompleted(levels[0]);
            var unlocked = new List<Level>();
            gameManager.OnLevelUnlocked += unlocked.Add;

            // A second completion of the same level must fire no unlock and must not beat the
            // game, while the second level stays unlocked from the first completion.
            gameManager.SetLevelCompleted(levels[0]);

            Assert.Empty(unlocked);
            Assert.True(levels[1].Unlocked);
            Assert.False(Profile.BeatenGame);
        }

        [Theory]
        [InlineData(0, 0, true)] // the first slot opens with the first chapter
        [InlineData(1, 1, false)] // the second waits for the third chapter
        [InlineData(2, 1, true)]
        [InlineData(4, 3, false)] // there are three slots
        [InlineData(4, -1, false)]
        public void KeychainSlotIsOpenOnceTheFurthestUnlockedLevelReachesItsChapter(int furthestUnlocked, int slot, bool open)
        {
            // Five one-level chapters make a level's index equal its chapter's index: a furthest
            // unlocked index of 2 reaches the third chapter and opens slot 1.
            var levels = StartGame(1, 1, 1, 1, 1);
            for (int i = 0; i <= furthestUnlocked; i++)
            {
                // Levels are unlocked directly, without any completion, so only the furthest
                // unlocked level decides which slots are open.
                levels[i].Unlocked = true;
            }

            Assert.Equal(open, gameManager.IsKeychainSlotUnlocked(slot));
        }

        [Theory]
        [InlineData(2, 0, DifficultyLevel.Normal, true)]
        [InlineData(2, 1, DifficultyLevel.Normal, false)] // not the chapter's first level
        [InlineData(1, 0, DifficultyLevel.Normal, false)] // no slot opens in the second chapter
        [InlineData(2, 0, DifficultyLevel.Hard, true)]
        [InlineData(4, 0, DifficultyLevel.Hard, false)] // the third slot; Hard has two
        public void LevelOpensASlotWhenItStartsASlotChapterWithinTheDifficultysSlotCount(int chapter, int level, DifficultyLevel difficulty, bool opens)
        {
            // Five two-level chapters; a level sits at chapter × 2 + level, so chapter 4, level 0
            // is levels[8].
            var levels = StartGame(2, 2, 2, 2, 2);
            // Three slots by default, with a separate value of two for Hard once the
            // per-difficulty flag is on.
            var slots = new DifficultyBasedField<int>(3);
            Set(slots, "specifyValuePerDifficulty", true);
            Set(slots, "hardDifficultyValue", 2);
            Set(config, "AvailableKeychainSlots", slots);
            Profile.PlaythroughData.SetDifficultyLevel(difficulty);

            Assert.Equal(opens, gameManager.DoesLevelUnlockKeychainSlot(levels[chapter * 2 + level]));
        }
    }

    /// <summary>
    /// GameAchievements with Steam absent: progress is kept in PlayerPrefs.
    /// </summary>
    public class AchievementTests : ProfileWorldTest
    {
        private LevelsPlayer levelsPlayer;
        private Action<GameplayEventsTracker> subscribeToGameplay;

        /// <summary>
        /// As GameManager.Start: Setup with the save event, then Subscribe with the chapters, the
        /// levels player, the main levels and the config's keychains.
        /// </summary>
        private void StartAchievements(Chapter[] chapters, GameConfig config)
        {
            var achievements = new GameAchievements();
            // The save event is given two actions that do nothing.
            achievements.Setup(new ActionReference(_ => { }, _ => { }));
            levelsPlayer = new GameObject("LevelsPlayer").AddComponent<LevelsPlayer>();
            var levelsManager = new GameObject("LevelsManager").AddComponent<LevelsManager>();
            levelsManager.SetLevels(Levels(chapters));
            // Subscribe hands back the callback that hooks a gameplay tracker, and each test calls
            // it once per tracker.
            achievements.Subscribe(chapters, levelsPlayer, levelsManager, config.Keychains, out subscribeToGameplay);
        }

        /// <summary>
        /// PlayerPrefs.GetInt returns 0 for a missing key, so an achievement that was never touched
        /// reads 0.
        /// </summary>
        private static int Achieved(string apiName) => PlayerPrefs.GetInt("SteamAchievements_" + apiName);

        [Theory]
        [InlineData("EnemiesKilledWithPistol", "GameAchievementsData_EnemiesKilledWithPistol", "kill_x_enemies_with_pistol_achievement")]
        [InlineData("EnemiesKilledByKickHazard", "GameAchievementsData_EnemiesKilledByKickHazard", "kill_x_enemies_with_kick_hazard_achievement")]
        [InlineData("EnemiesStunnedWithThrow", "GameAchievementsData_EnemiesStunnedWithThrow", "stun_x_enemies_with_throw_achievement")]
        public void LifetimeCountAddsUpOverLevelsAndIsNotLoweredWhenTheLevelStatsReset(string stat, string counterKey, string achievement)
        {
            StartAchievements(BuildChapters(1), BuildConfig());
            // Reads, by reflection, the LevelStats property named by the test data from a tracker
            // and treats it as an integer stat.
            IntGameplayStat Stat(GameplayEventsTracker tracker) => (IntGameplayStat)typeof(LevelStats).GetProperty(stat).GetValue(tracker.LevelStats);

            // One tracker a spawned gameplay; its stats restart after each completed level.
            var first = new GameObject("Tracker").AddComponent<GameplayEventsTracker>();
            subscribeToGameplay(first);
            // Worked through: 2 are counted, the level stat is reset, then 3 more are counted on a
            // new tracker; the lifetime count must read 5, not 3.
            Stat(first).Add(2);
            Stat(first).Reset();
            var second = new GameObject("Tracker").AddComponent<GameplayEventsTracker>();
            subscribeToGameplay(second);
            Stat(second).Add(3);

            Assert.Equal(5, Achieved(achievement));
            // The same counter is also checked in PlayerPrefs.json under DataPath, parsed as JSON
            // and read under the counter key.
            Assert.Equal(5, (int)JObject.Parse(File.ReadAllText(Path.Combine(DataPath, "PlayerPrefs.json")))[counterKey]);
        }

        [Theory]
        [InlineData(DifficultyLevel.Hard, "beat_game_achievement", "beat_game_on_hardcore_difficulty_achievement")]
        [InlineData(DifficultyLevel.Hardcore, "beat_game_on_hardcore_difficulty_achievement", "beat_game_achievement")]
        public void FinishingAChaptersLastLevelCompletesTheChapterAndTheGamesLastBeatsItAtItsDifficulty(DifficultyLevel difficulty, string beaten, string notBeaten)
        {
            // Chapters of one and two levels: levels[0] ends the first chapter, levels[1] sits mid
            // second chapter, and levels[2] ends the second chapter and the game.
            var chapters = BuildChapters(1, 2);
            var config = BuildConfig();
            StartAchievements(chapters, config);
            LoadProfile(0, BuildSaveSystem(), chapters, config, clean: true);
            Profile.PlaythroughData.SetDifficultyLevel(difficulty);
            var levels = Levels(chapters);

            levelsPlayer.OnLevelFinishedEvent(levels[0]);
            levelsPlayer.OnLevelFinishedEvent(levels[1]);
            Assert.Equal(1, Achieved("complete_chapter_nightclubs_achievement"));
            Assert.Equal(0, Achieved("complete_chapter_gardens_achievement"));
            Assert.Equal(0, Achieved(beaten));

            levelsPlayer.OnLevelFinishedEvent(levels[2]);
            Assert.Equal(1, Achieved("complete_chapter_gardens_achievement"));
            // Finishing the game's last level grants only the beat achievement for the profile's
            // difficulty, the plain one on Hard and the hardcore one on Hardcore.
            Assert.Equal(1, Achieved(beaten));
            Assert.Equal(0, Achieved(notBeaten));
        }

        [Fact]
        public void KeychainUnlockReportsTheCountOfAllUnlockedOnesIncludingThoseLoadedUnlocked()
        {
            var config = BuildConfig("a", "b", "c");
            config.Keychains[1].Unlock(); // from the loaded save, before the subscription
            StartAchievements(BuildChapters(1), config);

            // Only c is unlocked after subscribing and a stays locked, so the reported 2 counts b,
            // unlocked earlier, together with c.
            config.Keychains[2].Unlock();

            Assert.Equal(2, Achieved("unlock_all_keychains_achievement"));
        }
    }
}
