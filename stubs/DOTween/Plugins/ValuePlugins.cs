// Stand-in for DOTween's value plugins (DG.Tweening.Plugins): interpolation of floats, vectors and
// colours, and the offset paths of shakes and punches.
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins
{
    internal sealed class FloatPlugin : ABSTweenPlugin<float, float, FloatOptions>
    {
        internal static readonly FloatPlugin Instance = new FloatPlugin();

        internal override float ConvertToStartValue(float current) => current;

        internal override float Evaluate(ref FloatOptions options, float startValue, float endValue, float t, float current)
        {
            var value = startValue + (endValue - startValue) * t;
            return options.snapping ? Mathf.Round(value) : value;
        }
    }

    internal sealed class Vector2Plugin : ABSTweenPlugin<Vector2, Vector2, VectorOptions>
    {
        internal static readonly Vector2Plugin Instance = new Vector2Plugin();

        internal override Vector2 ConvertToStartValue(Vector2 current) => current;

        internal override Vector2 Evaluate(ref VectorOptions options, Vector2 startValue, Vector2 endValue, float t, Vector2 current)
        {
            var value = Vector2.LerpUnclamped(startValue, endValue, t);
            return options.snapping ? new Vector2(Mathf.Round(value.x), Mathf.Round(value.y)) : value;
        }
    }

    internal sealed class Vector3Plugin : ABSTweenPlugin<Vector3, Vector3, VectorOptions>
    {
        internal static readonly Vector3Plugin Instance = new Vector3Plugin();

        internal override Vector3 ConvertToStartValue(Vector3 current) => current;

        internal override Vector3 Evaluate(ref VectorOptions options, Vector3 startValue, Vector3 endValue, float t, Vector3 current)
        {
            var value = Vector3.LerpUnclamped(startValue, endValue, t);
            return options.snapping ? new Vector3(Mathf.Round(value.x), Mathf.Round(value.y), Mathf.Round(value.z)) : value;
        }
    }

    internal sealed class ColorPlugin : ABSTweenPlugin<Color, Color, ColorOptions>
    {
        internal static readonly ColorPlugin Instance = new ColorPlugin();

        internal override Color ConvertToStartValue(Color current) => current;

        internal override Color Evaluate(ref ColorOptions options, Color startValue, Color endValue, float t, Color current)
        {
            if (options.alphaOnly)
            {
                current.a = startValue.a + (endValue.a - startValue.a) * t;
                return current;
            }
            return Color.LerpUnclamped(startValue, endValue, t);
        }
    }

    // A path of offsets from the start value, visited at even intervals and joined by straight
    // lines; the path starts and ends at offset zero. Shakes and punches are made of one.
    internal sealed class OffsetPathPlugin : ABSTweenPlugin<Vector3, Vector3, NoOptions>
    {
        private readonly Vector3[] offsets;
        private readonly bool snapping;

        internal OffsetPathPlugin(Vector3[] offsets, bool snapping)
        {
            this.offsets = offsets;
            this.snapping = snapping;
        }

        internal override Vector3 ConvertToStartValue(Vector3 current) => current;

        internal override Vector3 Evaluate(ref NoOptions options, Vector3 startValue, Vector3 endValue, float t, Vector3 current)
        {
            var segments = offsets.Length - 1;
            var position = Mathf.Clamp01(t) * segments;
            var index = Mathf.Min((int)position, segments - 1);
            var offset = Vector3.LerpUnclamped(offsets[index], offsets[index + 1], position - index);
            var value = startValue + offset;
            return snapping ? new Vector3(Mathf.Round(value.x), Mathf.Round(value.y), Mathf.Round(value.z)) : value;
        }

        // Shaking: a point jumps around the start within strength, each jump turning by about half
        // a turn, give or take randomness degrees; with fadeOut the reach shrinks to nothing.
        internal static OffsetPathPlugin Shake(float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut, bool snapping)
        {
            var count = Mathf.Max(2, Mathf.RoundToInt(vibrato * duration));
            var offsets = new Vector3[count + 1];
            var angle = Random.Range(0f, 360f);
            for (var i = 1; i < count; i++)
            {
                var reach = fadeOut ? 1f - (float)(i - 1) / count : 1f;
                var radians = angle * Mathf.Deg2Rad;
                offsets[i] = new Vector3(Mathf.Cos(radians) * strength.x, Mathf.Sin(radians) * strength.y, 0f) * reach;
                angle += 180f + Random.Range(-randomness, randomness);
            }
            return new OffsetPathPlugin(offsets, snapping);
        }

        // Punching: a push by punch, then swings back and forth past the start, each smaller, the
        // swings back scaled by elasticity (0 stops at the start, 1 swings as far back).
        internal static OffsetPathPlugin Punch(Vector3 punch, float duration, int vibrato, float elasticity)
        {
            var count = Mathf.Max(2, Mathf.RoundToInt(vibrato * duration));
            var offsets = new Vector3[count + 1];
            for (var i = 1; i < count; i++)
            {
                var reach = 1f - (float)(i - 1) / count;
                offsets[i] = i % 2 == 1 ? punch * reach : -punch * (reach * Mathf.Clamp01(elasticity));
            }
            return new OffsetPathPlugin(offsets, false);
        }
    }
}
