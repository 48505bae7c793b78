// Stand-in for UnityEngine.Splines.Spline (Splines package): an open piecewise cubic Bezier curve
// through its knots. Segment i runs from knot i to knot i + 1 with control points at the knots'
// outgoing and incoming tangents. A normalized t is a fraction of the curve's length, found from
// a table of chord lengths sampled along each segment.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Splines
{
    public class Spline
    {
        private const int SamplesPerSegment = 30;

        private readonly List<BezierKnot> knots = new List<BezierKnot>();

        // segmentLengths[i][s]: length along segment i up to curve parameter s / SamplesPerSegment.
        private List<float[]> segmentLengths;

        public IEnumerable<BezierKnot> Knots
        {
            get => knots.ToArray();
            set
            {
                knots.Clear();
                knots.AddRange(value);
                segmentLengths = null;
            }
        }

        // Sets every knot's tangents from its neighbours. AutoSmooth points both tangents along the
        // line from the previous to the next knot, each a third of the distance to its own
        // neighbour long; Linear makes them zero so the segments are straight.
        public void SetTangentMode(TangentMode mode)
        {
            for (var i = 0; i < knots.Count; i++)
            {
                knots[i] = WithTangents(i, mode);
            }
            segmentLengths = null;
        }

        public float GetLength()
        {
            var lengths = Lengths();
            return lengths.Sum(l => l[SamplesPerSegment]);
        }

        // Converts a position along the curve between knot index, normalized fraction of the length
        // and distance from the start.
        public float ConvertIndexUnit(float t, PathIndexUnit fromUnit, PathIndexUnit targetUnit)
        {
            var distance = ToDistance(t, fromUnit);
            switch (targetUnit)
            {
                case PathIndexUnit.Distance:
                    return distance;
                case PathIndexUnit.Knot:
                    return DistanceToCurve(distance);
                default:
                    var length = GetLength();
                    return length > 0f ? distance / length : 0f;
            }
        }

        // The position at normalized t (a fraction of the length), in the spline's own space.
        internal Vector3 EvaluatePosition(float t)
        {
            if (knots.Count == 0)
            {
                return Vector3.zero;
            }
            if (knots.Count == 1)
            {
                return knots[0].Position;
            }
            return EvaluateCurve(DistanceToCurve(Mathf.Clamp01(t) * GetLength()));
        }

        private float ToDistance(float t, PathIndexUnit unit)
        {
            switch (unit)
            {
                case PathIndexUnit.Distance:
                    return Mathf.Clamp(t, 0f, GetLength());
                case PathIndexUnit.Knot:
                    return CurveToDistance(t);
                default:
                    return Mathf.Clamp01(t) * GetLength();
            }
        }

        // Curve index: the integer part is the segment, the fraction its Bezier parameter.
        private float CurveToDistance(float curveIndex)
        {
            var lengths = Lengths();
            if (lengths.Count == 0)
            {
                return 0f;
            }
            curveIndex = Mathf.Clamp(curveIndex, 0f, lengths.Count);
            var segment = Mathf.Min(Mathf.FloorToInt(curveIndex), lengths.Count - 1);
            var distance = 0f;
            for (var i = 0; i < segment; i++)
            {
                distance += lengths[i][SamplesPerSegment];
            }
            var table = lengths[segment];
            var position = (curveIndex - segment) * SamplesPerSegment;
            var sample = Mathf.Min(Mathf.FloorToInt(position), SamplesPerSegment - 1);
            return distance + Mathf.Lerp(table[sample], table[sample + 1], position - sample);
        }

        private float DistanceToCurve(float distance)
        {
            var lengths = Lengths();
            for (var i = 0; i < lengths.Count; i++)
            {
                var table = lengths[i];
                var segmentLength = table[SamplesPerSegment];
                if (distance <= segmentLength || i == lengths.Count - 1)
                {
                    distance = Mathf.Clamp(distance, 0f, segmentLength);
                    for (var s = 0; s < SamplesPerSegment; s++)
                    {
                        if (distance <= table[s + 1])
                        {
                            var span = table[s + 1] - table[s];
                            var fraction = span > 0f ? (distance - table[s]) / span : 0f;
                            return i + (s + fraction) / SamplesPerSegment;
                        }
                    }
                    return i + 1f;
                }
                distance -= segmentLength;
            }
            return 0f;
        }

        private Vector3 EvaluateCurve(float curveIndex)
        {
            var segments = knots.Count - 1;
            curveIndex = Mathf.Clamp(curveIndex, 0f, segments);
            var segment = Mathf.Min(Mathf.FloorToInt(curveIndex), segments - 1);
            return EvaluateSegment(segment, curveIndex - segment);
        }

        private Vector3 EvaluateSegment(int segment, float t)
        {
            var a = knots[segment];
            var b = knots[segment + 1];
            var p0 = a.Position;
            var p1 = a.Position + a.Rotation * a.TangentOut;
            var p2 = b.Position + b.Rotation * b.TangentIn;
            var p3 = b.Position;
            var u = 1f - t;
            return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
        }

        private List<float[]> Lengths()
        {
            if (segmentLengths != null)
            {
                return segmentLengths;
            }
            segmentLengths = new List<float[]>();
            for (var i = 0; i < knots.Count - 1; i++)
            {
                var table = new float[SamplesPerSegment + 1];
                var previous = EvaluateSegment(i, 0f);
                for (var s = 1; s <= SamplesPerSegment; s++)
                {
                    var point = EvaluateSegment(i, s / (float)SamplesPerSegment);
                    table[s] = table[s - 1] + Vector3.Distance(previous, point);
                    previous = point;
                }
                segmentLengths.Add(table);
            }
            return segmentLengths;
        }

        private BezierKnot WithTangents(int index, TangentMode mode)
        {
            var knot = knots[index];
            if (mode == TangentMode.AutoSmooth)
            {
                var current = knot.Position;
                var previous = index > 0 ? knots[index - 1].Position : current;
                var next = index < knots.Count - 1 ? knots[index + 1].Position : current;
                var direction = (next - previous).normalized;
                knot.Rotation = Quaternion.identity;
                knot.TangentIn = -direction * (Vector3.Distance(previous, current) / 3f);
                knot.TangentOut = direction * (Vector3.Distance(current, next) / 3f);
            }
            else if (mode == TangentMode.Linear)
            {
                knot.TangentIn = Vector3.zero;
                knot.TangentOut = Vector3.zero;
            }
            return knot;
        }
    }
}
