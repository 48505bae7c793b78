// Stand-in for Cinemachine.CinemachineBlendDefinition (Cinemachine): how one camera goes to the next,
// a style and a time, and the 0..1 curve of the style.
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct CinemachineBlendDefinition
    {
        public Style m_Style;
        public float m_Time;
        public AnimationCurve m_CustomCurve;

        public CinemachineBlendDefinition(Style style, float time)
        {
            m_Style = style;
            m_Time = time;
            m_CustomCurve = null;
        }

        public enum Style
        {
            Cut,
            EaseInOut,
            EaseIn,
            EaseOut,
            HardIn,
            HardOut,
            Linear,
            Custom,
        }

        public float BlendTime => m_Style == Style.Cut ? 0f : m_Time;

        // The curve's tangents give the named easings: flat ends ease, steep ends are hard.
        public AnimationCurve BlendCurve
        {
            get
            {
                switch (m_Style)
                {
                    case Style.Custom:
                        return m_CustomCurve ?? Curve(0f, 0f);
                    case Style.EaseIn:
                        return Curve(0f, 2f);
                    case Style.EaseOut:
                        return Curve(2f, 0f);
                    case Style.HardIn:
                        return Curve(0f, 3f);
                    case Style.HardOut:
                        return Curve(3f, 0f);
                    case Style.Linear:
                    case Style.Cut:
                        return Curve(1f, 1f);
                    default:
                        return Curve(0f, 0f);
                }
            }
        }

        private static AnimationCurve Curve(float startTangent, float endTangent) =>
            new AnimationCurve(new Keyframe(0f, 0f, 0f, startTangent), new Keyframe(1f, 1f, endTangent, 0f));
    }
}
