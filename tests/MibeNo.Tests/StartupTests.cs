using System.Collections.Generic;
using System.IO;
using System.Linq;
using MibeNo.Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// The start of the game as the host runs it: boot, the main scene's root objects, the frame
    /// loop; the game's own start-up sequence then brings up the main menu.
    /// </summary>
    public class StartupTests : EngineTest
    {
        private bool quit;

        public StartupTests()
        {
            Application.quitting += OnQuit;
        }

        public override void Dispose()
        {
            Application.quitting -= OnQuit;
            base.Dispose();
        }

        private void OnQuit() => quit = true;

        [Fact]
        public void GameStartsToTheMainMenuWithoutErrors()
        {
            var scene = StartHost();

            Assert.True(scene.MainMenuShown);
            Assert.Empty(Errors);
            Assert.False(quit);
        }

        [Fact]
        public void ExitInTheMainMenuQuitsTheGame()
        {
            StartHost();

            // Exit is the sixth item, below New game, Play, Change profile, Settings and Credits;
            // it asks for confirmation.
            for (int i = 0; i < 6; i++)
            {
                Press("<Keyboard>/downArrow");
            }
            Press("<Keyboard>/enter");
            Assert.False(quit);
            Press("<Keyboard>/enter");

            Assert.True(quit);
            Assert.Empty(Errors);
        }

        /// <summary>
        /// After a first start in which a new game played its first level, Continue (the first
        /// item) on the next start goes, through the keychains screen, into the last unlocked level
        /// while the title's spectrum still reads the music, between the bars of the menu song.
        /// </summary>
        [Fact]
        public void ContinueGoesIntoTheLastUnlockedLevelWithoutErrors()
        {
            StartHost();
            StartNewGame();
            RunUntil(() => GameManager.Instance.LevelsPlayer.CurrentLevel?.name == "Level 2");
            // Quitting tears the world down in no set order; only the next start is looked at.
            EngineLoop.Reset();
            Errors.Clear();

            StartHost();
            Press("<Keyboard>/downArrow");
            Press("<Keyboard>/enter", 1f);
            // The keychains screen comes first, now that the keychains are open; Space starts.
            Press("<Keyboard>/space");

            RunUntil(() => GameManager.Instance.LevelsPlayer.CurrentLevel?.name == "Level 2");
            Assert.Empty(Errors);
        }

        /// <summary>
        /// The second level's flow ends once its tutorial is closed; the pause menu's Exit to menu
        /// (the sixth item), confirmed, leaves the level while its exit sequence waits for a beat,
        /// and the title's beats that follow run nothing of the level.
        /// </summary>
        [Fact]
        public void ExitingToTheMenuWhileTheLevelIsEndingLeavesNothingOfTheLevelRunning()
        {
            var scene = StartHost();
            StartNewGame();
            CloseTheKeychainsTutorial(0f);
            RunUntil(() => Get<bool>(Object.FindObjectOfType<DefaultLevelInstance>(), "exitAlreadyRequested"));
            Press("<Keyboard>/escape", 1f);
            for (int i = 0; i < 5; i++)
            {
                Press("<Keyboard>/downArrow");
            }
            Press("<Keyboard>/enter");
            Press("<Keyboard>/enter", 3f);

            Assert.True(scene.MainMenuShown);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AGamepadPressThatSwitchesToTheGamepadOpensTheDifficultiesWithOneSelectedAndNextStartsTheGame()
        {
            StartHost();

            // New game is hovered with a key; the first gamepad press moves the game onto the
            // gamepad scheme and clicks it, and on a gamepad Normal starts selected.
            Press("<Keyboard>/downArrow");
            Press("<XInputController>/buttonSouth", 1f);
            var items = Get<DifficultyLevelItemButtonsController>(Object.FindObjectOfType<DifficultySelectScreen>(), "itemsController");
            Assert.Equal(items.Buttons[1], items.SelectedButton);

            Press("<XInputController>/buttonSouth", 1f);
            Assert.Equal(DifficultyLevel.Normal, GlobalSettings.DifficultyLevel);
            Assert.NotNull(GameplayManager.GetInstance());
            Assert.Empty(Errors);
        }

        [Fact]
        public void ANewGamePlaysTheChaptersThroughToTheGameCompletedMainMenu()
        {
            var scene = StartHost();
            GameManager game = GameManager.Instance;
            var completions = new List<(Level level, bool firstTime, string song, bool playing, int beat)>();
            var unlocked = new List<Level>();
            game.OnLevelCompleted += result => completions.Add((result.Level, result.FirstTimeCompleted,
                game.RhythmContext.MusicController.SegmentedSongPlayer.CurrentSong.name,
                game.RhythmContext.MusicController.SegmentedSongPlayer.CurrentAudioSource.isPlaying, game.RhythmContext.BeatSystem.CurrentBeat));
            game.OnLevelUnlocked += unlocked.Add;

            StartNewGame();
            CloseTheKeychainsTutorial();
            RunFor(75f);

            // Each level ends by its own flow, on the beat of its chapter's song: completing one
            // unlocks the next, through the five chapters, and completing the last beats the game.
            Level[] levels = game.Chapters.SelectMany(x => x.GetLevels()).ToArray();
            Assert.Equal(5, game.Chapters.Count);
            Assert.Equal(17, levels.Length);
            Assert.All(levels, level => Assert.True(level.Completed));
            Assert.Equal(levels.Skip(1), unlocked);
            var firstCompletions = completions.Where(x => x.firstTime).ToList();
            Assert.Equal(levels, firstCompletions.Select(x => x.level));
            Assert.All(completions, x => Assert.Equal(x.level.Chapter.Song.name, x.song));
            Assert.All(completions, x => Assert.True(x.playing));
            Assert.True(firstCompletions[0].beat > 0 && firstCompletions[1].beat > firstCompletions[0].beat);

            JToken save = JObject.Parse(File.ReadAllText(Path.Combine(DataPath, "Saves", "save_slot_1.json")))["content"];
            Assert.Equal(17, (int)save["unlocked levels"]);
            Assert.Equal(17, (int)save["completed levels"]);
            Assert.True((bool)save["beaten game"]);

            // Back in the main menu the credits roll; closing them shows the game completed popup.
            object Screen(string screen, string shownField) => SceneBuilder.Get(SceneBuilder.Get(Object.FindObjectOfType<MainMenu>(), screen), shownField);
            Assert.True(scene.MainMenuShown);
            Assert.True((bool?)Screen("creditsScreen", "shown"));
            Press("<Keyboard>/escape");
            Press("<Keyboard>/enter");
            RunFor(1f);

            // The hover is still on New game: Play, two below it past Level select, lists the
            // chapters; Change profile, below Play, lists the profiles.
            Press("<Keyboard>/downArrow");
            Press("<Keyboard>/downArrow");
            Press("<Keyboard>/enter");
            RunFor(1f);
            Assert.True((bool)Screen("chapterSelectScreen", "shown"));
            Press("<Keyboard>/escape");
            RunFor(1f);
            Press("<Keyboard>/downArrow");
            Press("<Keyboard>/enter");
            RunFor(1f);
            Assert.True((bool?)Screen("profileSelectScreen", "isOpen"));

            Assert.Empty(Errors);
            Assert.False(quit);
        }
    
        /// <summary>
        /// A development build (the host's --development) holds the debug UI: during gameplay F3
        /// shows the levels screen, whose buttons jump to a level, then the basic screen.
        /// </summary>
        [Fact]
        public void InADevelopmentBuildF3ShowsTheDebugScreensInTurnDuringGameplay()
        {
            EngineLoop.DevelopmentBuild = true;
            try
            {
                StartHost();
                StartNewGame();
                RunUntil(() => GameManager.Instance.LevelsPlayer.CurrentLevel?.name == "Level 1");
                var levelsDebug = Object.FindObjectOfType<LevelsDebug>();
                GameObject levels = Get<GameObject>(levelsDebug, "content");
                GameObject basic = Get<GameObject>(Object.FindObjectOfType<GameplayBasicDebug>(), "content");

                Press("<Keyboard>/f3");
                Assert.True(levels.activeSelf);
                // The first chapter's third button.
                levelsDebug.GetComponentsInChildren<UnityEngine.UI.Button>()[2].onClick.Invoke();
                RunFor(1f);
                Assert.Equal("Level 3", GameManager.Instance.LevelsPlayer.CurrentLevel?.name);

                Press("<Keyboard>/f3");
                Assert.False(levels.activeSelf);
                Assert.True(basic.activeSelf);
                Assert.Empty(Errors);
            }
            finally
            {
                EngineLoop.DevelopmentBuild = false;
            }
        }

        /// <summary>
        /// T on the title starts the test chapter (whose one level, ending by its flow, then leads
        /// back to the title) in a development build and does nothing in a release one.
        /// </summary>
        [Theory]
        [InlineData(true, "Test level")]
        [InlineData(false, null)]
        public void TOnTheTitleStartsTheTestChapterInADevelopmentBuild(bool development, string level)
        {
            EngineLoop.DevelopmentBuild = development;
            try
            {
                StartHost();
                Level started = null;
                GameManager.Instance.OnGameplayStarted += () => started = GameManager.Instance.LevelsPlayer.CurrentLevel;
                Press("<Keyboard>/t", 3f);

                Assert.Equal(level, started?.name);
                Assert.Empty(Errors);
            }
            finally
            {
                EngineLoop.DevelopmentBuild = false;
            }
        }
    }
}
