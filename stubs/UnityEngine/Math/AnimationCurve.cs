// Stand-in for UnityEngine.AnimationCurve (Unity engine): keyframes evaluated as cubic Hermite segments.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField, JsonProperty]
        private Keyframe[] m_Keys = new Keyframe[0];

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        [JsonIgnore]
        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set
            {
                m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            var slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public float Evaluate(float time)
        {
            var keyframes = m_Keys;
            if (keyframes == null || keyframes.Length == 0)
            {
                return 0f;
            }
            var last = keyframes.Length - 1;
            // Outside the keys the curve always holds its end values here; Unity does so by
            // default but also honours preWrapMode and postWrapMode, which this stub lacks.
            if (time <= keyframes[0].time)
            {
                return keyframes[0].value;
            }
            if (time >= keyframes[last].time)
            {
                return keyframes[last].value;
            }
            var i = 0;
            while (i < last - 1 && time >= keyframes[i + 1].time)
            {
                i++;
            }
            var k0 = keyframes[i];
            var k1 = keyframes[i + 1];
            var span = k1.time - k0.time;
            if (span <= 0f)
            {
                return k1.value;
            }
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            // Always plain Hermite here; Unity uses weighted tangents where a key asks for them.
            var s = (time - k0.time) / span;
            var s2 = s * s;
            var s3 = s2 * s;
            var h00 = 2f * s3 - 3f * s2 + 1f;
            var h10 = s3 - 2f * s2 + s;
            var h01 = -2f * s3 + 3f * s2;
            var h11 = s3 - s2;
            return h00 * k0.value + h10 * span * k0.outTangent + h01 * k1.value + h11 * span * k1.inTangent;
        }
    }
}
