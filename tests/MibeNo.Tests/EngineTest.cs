using System;
using System.IO;
using System.Reflection;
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
        /// Sets a field the engine's scene loading would set (a private [SerializeField] one).
        /// </summary>
        protected static T Set<T>(T target, string field, object value)
        {
            FindField(target.GetType(), field).SetValue(target, value);
            return target;
        }

        protected static TValue Get<TValue>(object target, string field)
        {
            return (TValue)FindField(target.GetType(), field).GetValue(target);
        }

        private static FieldInfo FindField(Type type, string field)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var found = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            ?? t.GetField($"<{field}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (found != null)
                {
                    return found;
                }
            }
            throw new MissingFieldException(type.Name, field);
        }
    }
}
