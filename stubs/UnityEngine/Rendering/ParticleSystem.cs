// Stand-in for UnityEngine.ParticleSystem (Unity engine): a component with the play state and the
// clock of the engine's particle system. No particles are simulated or drawn; while playing, its
// time advances each frame, and a non-looping system stops at the end of its duration and then
// carries out its stop action (disable, destroy, or the OnParticleSystemStopped message).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed partial class ParticleSystem : Component
    {
        private static readonly List<ParticleSystem> Playing = new List<ParticleSystem>();
        private static bool hooked;

        [SerializeField] private MainSettings mainSettings = new MainSettings();
        [SerializeField] private EmissionSettings emissionSettings = new EmissionSettings();
        [SerializeField] private ShapeSettings shapeSettings = new ShapeSettings();

        private bool playing;
        private bool paused;
        private float timeValue;

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public ShapeModule shape => new ShapeModule(this);

        public bool isPlaying => playing && !paused;

        // No particles are simulated, so none is ever alive.
        public int particleCount => 0;

        public float time
        {
            get => timeValue;
            set => timeValue = Mathf.Max(0f, value);
        }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (var system in Affected(withChildren))
            {
                system.StartPlaying();
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            // No particles are alive to linger, so both behaviours stop at once.
            foreach (var system in Affected(withChildren))
            {
                system.StopPlaying(true);
            }
        }

        public void Pause() => Pause(true);

        public void Pause(bool withChildren)
        {
            foreach (var system in Affected(withChildren))
            {
                if (system.playing)
                {
                    system.paused = true;
                    Playing.Remove(system);
                }
            }
        }

        // There are no live particles to remove.
        public void Clear() => Clear(true);

        public void Clear(bool withChildren)
        {
        }

        // Particles are not simulated, so emitting adds nothing to follow.
        public void Emit(int count)
        {
        }

        // Advances the clock by t (from zero when restart) and leaves the system paused, as the
        // engine does.
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            // The fixedTimeStep argument is ignored here, so t is added in a single step, whereas
            // the engine, when it is true, advances in steps of Time.fixedDeltaTime.
            foreach (var system in Affected(withChildren))
            {
                if (restart)
                {
                    system.timeValue = 0f;
                }
                system.Advance(t);
                system.playing = true;
                system.paused = true;
                Playing.Remove(system);
            }
        }

        internal override void OnHierarchyActivated()
        {
            if (mainSettings.playOnAwake)
            {
                StartPlaying();
            }
        }

        internal override void OnHierarchyDeactivated() => StopPlaying(false);

        internal override void DestroyComponent(bool wasActive)
        {
            StopPlaying(false);
            base.DestroyComponent(wasActive);
        }

        private IEnumerable<ParticleSystem> Affected(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        private void StartPlaying()
        {
            if (isDestroyed || !gameObject.activeInHierarchy)
            {
                return;
            }
            if (!playing)
            {
                timeValue = 0f;
            }
            playing = true;
            paused = false;
            if (!hooked)
            {
                hooked = true;
                EngineLoop.EngineUpdate += AdvanceAll;
            }
            if (!Playing.Contains(this))
            {
                Playing.Add(this);
            }
        }

        private void StopPlaying(bool runStopAction)
        {
            var wasRunning = playing;
            playing = false;
            paused = false;
            Playing.Remove(this);
            if (wasRunning && runStopAction)
            {
                RunStopAction();
            }
        }

        private void Advance(float deltaTime)
        {
            var duration = mainSettings.duration;
            timeValue += deltaTime;
            if (mainSettings.loop)
            {
                if (duration > 0f && timeValue >= duration)
                {
                    timeValue %= duration;
                }
            }
            else if (timeValue >= duration)
            {
                timeValue = duration;
            }
        }

        private static void AdvanceAll()
        {
            foreach (var system in Playing.ToArray())
            {
                if (system == null || !system.isPlaying)
                {
                    Playing.Remove(system);
                    continue;
                }
                system.Advance(system.mainSettings.useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
                if (!system.mainSettings.loop && system.timeValue >= system.mainSettings.duration)
                {
                    system.StopPlaying(true);
                }
            }
        }

        private void RunStopAction()
        {
            switch (mainSettings.stopAction)
            {
                case ParticleSystemStopAction.Disable:
                    gameObject.SetActive(false);
                    break;
                case ParticleSystemStopAction.Destroy:
                    Destroy(gameObject);
                    break;
                case ParticleSystemStopAction.Callback:
                    gameObject.SendMessage("OnParticleSystemStopped", null, SendMessageOptions.DontRequireReceiver);
                    break;
            }
        }
    }
}
