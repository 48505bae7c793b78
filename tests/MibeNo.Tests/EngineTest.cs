using System;
using System.Collections.Generic;
using System.IO;
using MibeNo.Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The engine stand-in is one world for the whole process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MibeNo.Tests
{
    /// <summary>
    /// Base of the tests that build game objects: each test starts from an empty world, a clean
    /// clock and its own persistent data folder, as a fresh start of the player would.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "MibeNo.Tests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The errors and exceptions the game logged during the test, with their stack traces.
        /// </summary>
        protected readonly List<string> Errors = new List<string>();

        protected const int Frequency = 44100;
        protected const int Channels = 2;

        /// <summary>
        /// Writes a 16-bit PCM WAV file into the test's data folder and returns its path.
        /// </summary>
        protected string WriteWav(string fileName, float seconds, Func<int, int, float> sample)
        {
            Directory.CreateDirectory(DataPath);
            string path = Path.Combine(DataPath, fileName);
            int frames = Mathf.RoundToInt(seconds * Frequency);
            using var writer = new BinaryWriter(File.Create(path));
            writer.Write("RIFF"u8);
            writer.Write(36 + frames * Channels * 2);
            writer.Write("WAVEfmt "u8);
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)Channels);
            writer.Write(Frequency);
            writer.Write(Frequency * Channels * 2);
            writer.Write((short)(Channels * 2));
            writer.Write((short)16);
            writer.Write("data"u8);
            writer.Write(frames * Channels * 2);
            for (int frame = 0; frame < frames; frame++)
            {
                for (int channel = 0; channel < Channels; channel++)
                {
                    writer.Write((short)Mathf.RoundToInt(Mathf.Clamp(sample(frame, channel), -1f, 1f) * 32767));
                }
            }
            return path;
        }

        /// <summary>
        /// Short decaying 1 kHz clicks, one on each beat from the first frame on.
        /// </summary>
        protected static Func<int, int, float> Clicks(float bpm)
        {
            int beatFrames = Mathf.RoundToInt(60f / bpm * Frequency);
            return (frame, channel) =>
            {
                float t = (float)(frame % beatFrames) / Frequency;
                return t < 0.03f ? 0.8f * Mathf.Exp(-t / 0.005f) * Mathf.Sin(2 * Mathf.PI * 1000f * t) : 0f;
            };
        }

        protected EngineTest()
        {
            Environment.SetEnvironmentVariable("MIBENO_PERSISTENT_DATA_PATH", DataPath);
            Application.logMessageReceived += OnLog;
            EngineLoop.Reset();
            // The game's smoothed audio clock is a static that only moves forward; a new start of
            // the player begins it at zero.
            typeof(SmoothDSP).GetProperty(nameof(SmoothDSP.ValueOnFrameStart)).SetValue(null, 0d);
        }

        public virtual void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            EngineLoop.Reset();
            if (Directory.Exists(DataPath))
            {
                Directory.Delete(DataPath, true);
            }
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type != LogType.Log && type != LogType.Warning)
            {
                Errors.Add(condition + "\n" + stackTrace);
            }
        }

        /// <summary>
        /// Presses a control for one frame, as a player taps a key, then lets the given time pass.
        /// </summary>
        protected static void Press(string control, float after = 0.2f)
        {
            InputSystem.FeedInput(control, 1f);
            EngineLoop.RunFrame(1f / 60f);
            InputSystem.FeedInput(control, 0f);
            RunFor(after);
        }

        /// <summary>
        /// Runs frames of 1/60 s until the given simulated time has passed.
        /// </summary>
        protected static void RunFor(float seconds, float frame = 1f / 60f)
        {
            for (float t = 0; t < seconds; t += frame)
            {
                EngineLoop.RunFrame(frame);
            }
        }

        /// <summary>
        /// The game as the host starts it: its scene built and played to the main menu.
        /// </summary>
        private protected static SceneBuilder StartHost()
        {
            EngineLoop.Boot(typeof(GameManager).Assembly);
            var scene = new SceneBuilder();
            scene.Build();
            RunFor(6f);
            return scene;
        }

        /// <summary>
        /// The game as the host starts it, with Settings picked on the title (below New game, Play
        /// and Change profile); it opens on its first page, Audio.
        /// </summary>
        protected static SettingsScreen OpenSettings()
        {
            StartHost();
            for (int i = 0; i < 4; i++)
            {
                Press("<Keyboard>/downArrow");
            }
            Press("<Keyboard>/enter", 1f);
            return UnityEngine.Object.FindObjectOfType<SettingsScreen>();
        }

        /// <summary>
        /// From the main menu of a fresh profile: New game, the first difficulty (picked with the
        /// arrows) and Next.
        /// </summary>
        protected static void StartNewGame()
        {
            Press("<Keyboard>/downArrow");
            Press("<Keyboard>/enter");
            RunFor(1f);
            Press("<Keyboard>/rightArrow");
            Press("<Keyboard>/enter");
        }

        /// <summary>
        /// In a new game, the second level, the first with a keychain challenge, opens with the
        /// keychains tutorial: its OK closes it, and the given time passes.
        /// </summary>
        protected static void CloseTheKeychainsTutorial(float after = 0.2f)
        {
            RunUntil(() => GameManager.Instance.LevelsPlayer.CurrentLevel?.name == "Level 2");
            RunFor(3f);
            Press("<Keyboard>/enter", after);
        }

        /// <summary>
        /// Plays frames until the condition holds; a game that no longer gets there fails the test.
        /// </summary>
        protected static void RunUntil(Func<bool> condition, float seconds = 20f)
        {
            for (float time = 0; !condition(); time += 1f / 60f)
            {
                Assert.True(time < seconds, "The game did not get there in time.");
                EngineLoop.RunFrame(1f / 60f);
            }
        }

        /// <summary>
        /// Sets a field the engine's scene loading would set (a private [SerializeField] one), as the
        /// host's scene builder does.
        /// </summary>
        protected static T Set<T>(T target, string field, object value)
        {
            SceneBuilder.Set(target, field, value);
            return target;
        }

        protected static TValue Get<TValue>(object target, string field) => (TValue)SceneBuilder.Get(target, field);
    }
}
