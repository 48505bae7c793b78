using System.Collections.Generic;
using MibeNo.Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// The start of the game as the host runs it: boot, the main scene's root objects, the frame
    /// loop; the game's own start-up sequence then brings up the main menu.
    /// </summary>
    public class StartupTests : EngineTest
    {
        private readonly List<string> errors = new List<string>();
        private bool quit;

        public StartupTests()
        {
            Application.logMessageReceived += OnLog;
            Application.quitting += OnQuit;
        }

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            Application.quitting -= OnQuit;
            base.Dispose();
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type != LogType.Log && type != LogType.Warning)
            {
                errors.Add(condition);
            }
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

        private static void Press(string control)
        {
            InputSystem.FeedInput(control, 1f);
            EngineLoop.RunFrame(1f / 60f);
            InputSystem.FeedInput(control, 0f);
            RunFor(0.2f);
        }

        [Fact]
        public void GameStartsToTheMainMenuWithoutErrors()
        {
            var scene = Start();

            Assert.True(scene.MainMenuShown);
            Assert.Empty(errors);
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
            Assert.Empty(errors);
        }
    }
}
