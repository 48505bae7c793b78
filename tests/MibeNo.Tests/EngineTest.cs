using System;
using System.IO;
using MibeNo.Host;
using UnityEngine;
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

        protected EngineTest()
        {
            Environment.SetEnvironmentVariable("MIBENO_PERSISTENT_DATA_PATH", DataPath);
            EngineLoop.Reset();
            // The game's smoothed audio clock is a static that only moves forward; a new start of
            // the player begins it at zero.
            typeof(SmoothDSP).GetProperty(nameof(SmoothDSP.ValueOnFrameStart)).SetValue(null, 0d);
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            if (Directory.Exists(DataPath))
            {
                Directory.Delete(DataPath, true);
            }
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
