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

        private SceneBuilder Start()
        {
            EngineLoop.Boot(typeof(GameManager).Assembly);
            var scene = new SceneBuilder();
            scene.Build();
            RunFor(6f);
            return scene;
        }

        [Fact]
        public void GameStartsToTheMainMenuWithoutErrors()
        {
            var scene = Start();

            Assert.True(scene.MainMenuShown);
            Assert.Empty(Errors);
            Assert.False(quit);
        }

        [Fact]
        public void ExitInTheMainMenuQuitsTheGame()
        {
            Start();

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
        /// After a first start in which a new game played the chapter through, Continue (the first
        /// item) on the next start goes into the last unlocked level while the title's spectrum
        /// still reads the music, between the bars of the menu song.
        /// </summary>
        [Fact]
        public void ContinueGoesIntoTheLastUnlockedLevelWithoutErrors()
        {
            Start();
            foreach (string control in new[] { "downArrow", "enter", "rightArrow", "enter" })
            {
                Press("<Keyboard>/" + control, 0.5f);
            }
            RunFor(8f);
            // Quitting tears the world down in no set order; only the next start is looked at.
            EngineLoop.Reset();
            Errors.Clear();

            Start();
            var played = new List<Level>();
            GameManager.Instance.OnLevelCompleted += result => played.Add(result.Level);
            Press("<Keyboard>/downArrow");
            Press("<Keyboard>/enter", 4f);

            Assert.Equal(GameManager.Instance.Chapters.Single().GetLevels().Skip(1), played.Distinct());
            Assert.Empty(Errors);
        }

        [Fact]
        public void ANewGamePlaysTheChapterThroughToTheGameCompletedMainMenu()
        {
            var scene = Start();
            GameManager game = GameManager.Instance;
            var completions = new List<(Level level, bool firstTime, string song, bool playing, int beat)>();
            var unlocked = new List<Level>();
            game.OnLevelCompleted += result => completions.Add((result.Level, result.FirstTimeCompleted,
                game.RhythmContext.MusicController.SegmentedSongPlayer.CurrentSong.name,
                game.RhythmContext.MusicController.SegmentedSongPlayer.CurrentAudioSource.isPlaying, game.RhythmContext.BeatSystem.CurrentBeat));
            game.OnLevelUnlocked += unlocked.Add;

            // New game, then the first difficulty (picked with the arrows) and Next.
            Press("<Keyboard>/downArrow");
            Press("<Keyboard>/enter");
            RunFor(1f);
            Press("<Keyboard>/rightArrow");
            Press("<Keyboard>/enter");
            RunFor(8f);

            // Each level ends by its own flow, on the beat of the chapter's song: completing the
            // first unlocks the second, and completing the last beats the game.
            Level[] levels = game.Chapters.Single().GetLevels();
            Assert.Equal(2, levels.Length);
            Assert.All(levels, level => Assert.True(level.Completed));
            Assert.Equal(levels.Skip(1), unlocked);
            var firstCompletions = completions.Where(x => x.firstTime).ToList();
            Assert.Equal(levels, firstCompletions.Select(x => x.level));
            Assert.All(completions, x => Assert.Equal(game.Chapters.Single().Song.name, x.song));
            Assert.All(completions, x => Assert.True(x.playing));
            Assert.True(firstCompletions[0].beat > 0 && firstCompletions[1].beat > firstCompletions[0].beat);

            JToken save = JObject.Parse(File.ReadAllText(Path.Combine(DataPath, "Saves", "save_slot_1.json")))["content"];
            Assert.Equal(2, (int)save["unlocked levels"]);
            Assert.Equal(2, (int)save["completed levels"]);
            Assert.True((bool)save["beaten game"]);

            // Back in the main menu the credits roll; closing them shows the game completed popup.
            object Screen(string screen, string shownField) => SceneBuilder.Get(SceneBuilder.Get(Object.FindObjectOfType<MainMenu>(), screen), shownField);
            Assert.True(scene.MainMenuShown);
            Assert.True((bool?)Screen("creditsScreen", "shown"));
            Press("<Keyboard>/escape");
            Press("<Keyboard>/enter");
            RunFor(1f);

            // The hover is still on New game: Play, two below it past Level select, lists the
            // chapter; Change profile, below Play, lists the profiles.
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
    }
}
