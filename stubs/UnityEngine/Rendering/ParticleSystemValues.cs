// Stand-in for ParticleSystem.MinMaxCurve, ParticleSystem.MinMaxGradient and ParticleSystem.Burst
// (Unity engine): the values a particle system's modules hold.
using System;

namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private ParticleSystemCurveMode modeValue;
            [SerializeField] private float constantMinValue;
            [SerializeField] private float constantMaxValue;

            public MinMaxCurve(float constant)
            {
                modeValue = ParticleSystemCurveMode.Constant;
                constantMinValue = constant;
                constantMaxValue = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                modeValue = ParticleSystemCurveMode.TwoConstants;
                constantMinValue = min;
                constantMaxValue = max;
            }

            public ParticleSystemCurveMode mode
            {
                get => modeValue;
                set => modeValue = value;
            }

            public float constant
            {
                get => constantMaxValue;
                set
                {
                    constantMinValue = value;
                    constantMaxValue = value;
                }
            }

            public float constantMin
            {
                get => constantMinValue;
                set => constantMinValue = value;
            }

            public float constantMax
            {
                get => constantMaxValue;
                set => constantMaxValue = value;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] private ParticleSystemGradientMode modeValue;
            [SerializeField] private Color colorValue;
            [SerializeField] private Gradient gradientValue;

            public MinMaxGradient(Color color)
            {
                modeValue = ParticleSystemGradientMode.Color;
                colorValue = color;
                gradientValue = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                modeValue = ParticleSystemGradientMode.Gradient;
                colorValue = Color.white;
                gradientValue = gradient;
            }

            public ParticleSystemGradientMode mode
            {
                get => modeValue;
                set => modeValue = value;
            }
        }

        // A burst of particles at a time in the cycle; its count is a constant or a range.
        [Serializable]
        public struct Burst
        {
            [SerializeField] private float timeValue;
            [SerializeField] private MinMaxCurve countValue;

            public Burst(float time, MinMaxCurve count)
            {
                timeValue = time;
                countValue = count;
            }

            public MinMaxCurve count
            {
                get => countValue;
                set => countValue = value;
            }

            public short minCount
            {
                get => (short)countValue.constantMin;
                set
                {
                    countValue.mode = ParticleSystemCurveMode.TwoConstants;
                    countValue.constantMin = value;
                }
            }

            public short maxCount
            {
                get => (short)countValue.constantMax;
                set
                {
                    countValue.mode = ParticleSystemCurveMode.TwoConstants;
                    countValue.constantMax = value;
                }
            }
        }
    }
}
