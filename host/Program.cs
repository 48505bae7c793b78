// The start of the program. This host stands in for the engine's player: it points the persistent
// data folder somewhere, boots the game assembly ([RuntimeInitializeOnLoadMethod]), builds the main
// scene's root objects in code (SceneBuilder) and runs the frame loop on simulated time.
//
// Usage: MibeNo.Host [--seconds N] [--quiet] [--development] [--press <seconds>:<controlPath>]...
//   --seconds N   simulated seconds to run (default 10); the run also ends on Application.Quit()
//   --quiet       show only warnings and errors from the game
//   --development run as a development build (Debug.isDebugBuild): the game's debug screens and
//                 debug keys work
//   --press T:P   at simulated second T, press the control P (e.g. 4:<Keyboard>/enter) for one frame,
//                 through the Input System stand-in; repeat to press several in turn
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MibeNo.Host
{
    internal static class Program
    {
        private const float FrameTime = 1f / 60f;

        private static int Main(string[] args)
        {
            float seconds = 10f;
            bool quiet = false;
            var presses = new List<(float time, string control)>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--seconds" when i + 1 < args.Length && float.TryParse(args[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds):
                        i++;
                        break;
                    case "--quiet":
                        quiet = true;
                        break;
                    case "--development":
                        EngineLoop.DevelopmentBuild = true;
                        break;
                    case "--press" when i + 1 < args.Length && TryParsePress(args[i + 1], out var press):
                        presses.Add(press);
                        i++;
                        break;
                    default:
                        Console.Error.WriteLine("usage: MibeNo.Host [--seconds N] [--quiet] [--development] [--press <seconds>:<controlPath>]...");
                        return 2;
                }
            }

            TextWriter console = Console.Out;
            if (quiet)
            {
                // The game's plain logs go to standard output; warnings and errors go to standard error.
                Console.SetOut(TextWriter.Null);
            }

            string dataPath = Environment.GetEnvironmentVariable("MIBENO_PERSISTENT_DATA_PATH");
            if (string.IsNullOrEmpty(dataPath))
            {
                string baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                dataPath = Path.Combine(string.IsNullOrEmpty(baseFolder) ? Path.GetTempPath() : baseFolder, "MibeNo");
                Environment.SetEnvironmentVariable("MIBENO_PERSISTENT_DATA_PATH", dataPath);
            }
            console.WriteLine($"[host] persistent data: {Application.persistentDataPath}");

            int errors = 0;
            int warnings = 0;
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                if (type == LogType.Warning)
                {
                    warnings++;
                }
                else if (type != LogType.Log)
                {
                    errors++;
                }
            };
            bool quit = false;
            Application.quitting += () => quit = true;

            EngineLoop.Boot(typeof(GameManager).Assembly);
            var scene = new SceneBuilder();
            scene.Build();

            int frames = 0;
            int totalFrames = (int)Math.Ceiling(seconds / FrameTime);
            var pending = presses.OrderBy(p => p.time).ToList();
            string held = null;
            while (frames < totalFrames && !quit)
            {
                if (held != null)
                {
                    InputSystem.FeedInput(held, 0f);
                    held = null;
                }
                if (pending.Count > 0 && pending[0].time <= frames * FrameTime)
                {
                    held = pending[0].control;
                    pending.RemoveAt(0);
                    console.WriteLine($"[host] {frames * FrameTime:0.00}s press {held}");
                    InputSystem.FeedInput(held, 1f);
                }
                EngineLoop.RunFrame(FrameTime);
                frames++;
            }

            console.WriteLine($"[host] frames run: {frames} ({frames * FrameTime:0.00}s simulated){(quit ? ", ended by Application.Quit()" : "")}");
            console.WriteLine($"[host] main menu shown: {(scene.MainMenuShown ? "yes" : "no")}");
            console.WriteLine($"[host] errors logged: {errors}, warnings logged: {warnings}");
            return errors == 0 ? 0 : 1;
        }

        private static bool TryParsePress(string text, out (float time, string control) press)
        {
            int colon = text.IndexOf(':');
            press = default;
            if (colon <= 0 || colon == text.Length - 1
                || !float.TryParse(text.Substring(0, colon), NumberStyles.Float, CultureInfo.InvariantCulture, out float time))
            {
                return false;
            }
            press = (time, text.Substring(colon + 1));
            return true;
        }
    }
}
