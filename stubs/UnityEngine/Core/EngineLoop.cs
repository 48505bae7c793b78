// Stand-in for the Unity engine's player loop. RunFrame is the one public entry, for the host and
// the tests: it advances the clocks and calls Start, FixedUpdate, Update, the coroutines,
// LateUpdate and the end-of-frame work in the engine's order, then carries out pending destroys.
// DevelopmentBuild, set by the host (and the tests) only, makes the player a development build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> GameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object target, float time)> PendingDestroys = new List<(Object, float)>();
        private static bool inFrame;

        // Calls the [RuntimeInitializeOnLoadMethod] methods of the given assemblies, as the engine
        // does when the player starts.
        public static void Boot(params Assembly[] assemblies)
        {
            var methods = assemblies.SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (method: m, attribute: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(p => p.attribute != null)
                .OrderBy(p => p.attribute.loadType == RuntimeInitializeLoadType.BeforeSceneLoad ? 0 : 1);
            foreach (var (method, _) in methods)
            {
                try
                {
                    method.Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }

        // Whether the player is a development build (Debug.isDebugBuild); false, as in a release player.
        public static bool DevelopmentBuild { get; set; }

        public static void RunFrame(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            AudioSettings.Advance(deltaTime);
            inFrame = true;
            try
            {
                FrameStarted?.Invoke();
                foreach (var behaviour in Snapshot())
                {
                    if (!behaviour.started && behaviour.isActiveAndEnabled)
                    {
                        behaviour.CallStart();
                    }
                }
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
                {
                    Time.BeginFixedStep();
                    ForEachStarted(b => b.CallFixedUpdate());
                    Physics.SendContactMessages();
                    Coroutines.ResumeAfterFixedUpdate();
                    Time.EndFixedStep();
                }
                ForEachStarted(b => b.CallUpdate());
                Coroutines.ResumeAfterUpdate();
                EngineUpdate?.Invoke();
                ForEachStarted(b => b.CallLateUpdate());
                FrameRendering?.Invoke();
                Coroutines.ResumeAtEndOfFrame();
            }
            finally
            {
                inFrame = false;
            }
            CarryOutDestroys();
        }

        // Destroys every object and resets the clocks, so that a test starts from an empty world.
        public static void Reset()
        {
            foreach (var go in GameObjects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    go.DestroyNow();
                }
            }
            GameObjects.Clear();
            Behaviours.Clear();
            PendingDestroys.Clear();
            Coroutines.Clear();
            Time.Reset();
            AudioSettings.Reset();
            WorldReset?.Invoke();
        }

        // The engine's own per-frame work after Update (particle playback, constraints) hooks in here.
        internal static event Action EngineUpdate;

        // The render pipeline's per-frame callbacks (after LateUpdate, before the end of the frame) hook in here.
        internal static event Action FrameRendering;

        // Work the engine does at the start of a frame, before any script (input timeouts), hooks in here.
        internal static event Action FrameStarted;

        // Engine systems that keep state outside the objects (the input devices) empty it here on Reset.
        internal static event Action WorldReset;

        internal static bool InFrame => inFrame;

        internal static void Register(GameObject gameObject) => GameObjects.Add(gameObject);

        internal static void Unregister(GameObject gameObject) => GameObjects.Remove(gameObject);

        internal static IEnumerable<GameObject> LiveGameObjects() => GameObjects.Where(go => !go.isDestroyed).ToArray();

        internal static void RegisterBehaviour(MonoBehaviour behaviour)
        {
            var order = behaviour.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            behaviour.executionOrder = order;
            var index = Behaviours.FindLastIndex(b => b.executionOrder <= order);
            Behaviours.Insert(index + 1, behaviour);
        }

        internal static void UnregisterBehaviour(MonoBehaviour behaviour) => Behaviours.Remove(behaviour);

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (delay <= 0f && !inFrame)
            {
                target.DestroyNow();
                return;
            }
            PendingDestroys.Add((target, Time.time + Mathf.Max(0f, delay)));
        }

        private static MonoBehaviour[] Snapshot() => Behaviours.ToArray();

        private static void ForEachStarted(Action<MonoBehaviour> message)
        {
            foreach (var behaviour in Snapshot())
            {
                if (behaviour.started && behaviour.isActiveAndEnabled)
                {
                    message(behaviour);
                }
            }
        }

        private static void CarryOutDestroys()
        {
            var due = PendingDestroys.Where(p => p.time <= Time.time).ToArray();
            PendingDestroys.RemoveAll(p => p.time <= Time.time);
            foreach (var (target, _) in due)
            {
                target.DestroyNow();
            }
        }
    }
}
