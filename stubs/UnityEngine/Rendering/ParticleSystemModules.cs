// Stand-in for the modules of UnityEngine.ParticleSystem (Unity engine): MainModule,
// EmissionModule and ShapeModule are views onto the system's settings, so writing through a copy
// of a module changes the system, as in the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        [Serializable]
        internal class MainSettings
        {
            public float duration = 5f;
            public bool loop = true;
            public bool playOnAwake = true;
            public bool useUnscaledTime;
            public ParticleSystemStopAction stopAction;
            public MinMaxCurve startSize = new MinMaxCurve(1f);
            public MinMaxCurve startSpeed = new MinMaxCurve(5f);
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
        }

        [Serializable]
        internal class EmissionSettings
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
            public float rateOverDistanceMultiplier = 1f;
            public List<Burst> bursts = new List<Burst>();
        }

        [Serializable]
        internal class ShapeSettings
        {
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public SkinnedMeshRenderer skinnedMeshRenderer;
            public Vector3 position;
            public Vector3 rotation;
            public Vector3 scale = Vector3.one;
            public float radius = 1f;
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            private MainSettings Settings => system.mainSettings;

            public float duration
            {
                get => Settings.duration;
                set => Settings.duration = value;
            }

            public bool loop
            {
                get => Settings.loop;
                set => Settings.loop = value;
            }

            public bool playOnAwake
            {
                get => Settings.playOnAwake;
                set => Settings.playOnAwake = value;
            }

            public bool useUnscaledTime
            {
                get => Settings.useUnscaledTime;
                set => Settings.useUnscaledTime = value;
            }

            public ParticleSystemStopAction stopAction
            {
                get => Settings.stopAction;
                set => Settings.stopAction = value;
            }

            public MinMaxCurve startSize
            {
                get => Settings.startSize;
                set => Settings.startSize = value;
            }

            public MinMaxCurve startSpeed
            {
                get => Settings.startSpeed;
                set => Settings.startSpeed = value;
            }

            public MinMaxGradient startColor
            {
                get => Settings.startColor;
                set => Settings.startColor = value;
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            private EmissionSettings Settings => system.emissionSettings;

            public bool enabled
            {
                get => Settings.enabled;
                set => Settings.enabled = value;
            }

            public MinMaxCurve rateOverTime
            {
                get => Settings.rateOverTime;
                set => Settings.rateOverTime = value;
            }

            public float rateOverDistanceMultiplier
            {
                get => Settings.rateOverDistanceMultiplier;
                set => Settings.rateOverDistanceMultiplier = value;
            }

            public int burstCount
            {
                get => Settings.bursts.Count;
                set
                {
                    var bursts = Settings.bursts;
                    var count = Mathf.Max(0, value);
                    if (bursts.Count > count)
                    {
                        bursts.RemoveRange(count, bursts.Count - count);
                    }
                    while (bursts.Count < count)
                    {
                        bursts.Add(new Burst(0f, new MinMaxCurve(30f)));
                    }
                }
            }

            public Burst GetBurst(int index)
            {
                var bursts = Settings.bursts;
                return index >= 0 && index < bursts.Count ? bursts[index] : default;
            }

            // Setting a burst past the end grows the list to hold it.
            public void SetBurst(int index, Burst burst)
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                if (burstCount <= index)
                {
                    burstCount = index + 1;
                }
                Settings.bursts[index] = burst;
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            private ShapeSettings Settings => system.shapeSettings;

            public ParticleSystemShapeType shapeType
            {
                get => Settings.shapeType;
                set => Settings.shapeType = value;
            }

            public SkinnedMeshRenderer skinnedMeshRenderer
            {
                get => Settings.skinnedMeshRenderer;
                set => Settings.skinnedMeshRenderer = value;
            }

            public Vector3 position
            {
                get => Settings.position;
                set => Settings.position = value;
            }

            public Vector3 rotation
            {
                get => Settings.rotation;
                set => Settings.rotation = value;
            }

            public Vector3 scale
            {
                get => Settings.scale;
                set => Settings.scale = value;
            }

            public float radius
            {
                get => Settings.radius;
                set => Settings.radius = value;
            }
        }
    }
}
