// Stand-in for the shape maths under the Unity engine's physics queries: a collider's or a query's
// shape in world space, as a core (a point, a segment or an oriented box) grown by a radius, so a
// sphere is a point, a capsule a segment and a ray a point of radius 0. It answers the distance
// between two shapes (negative when they overlap, then the depth along the separating axis of
// least overlap), the closest point, and the sweep of one shape along a direction.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class PhysicsShape
    {
        // Gaps below this count as contact.
        internal const float Skin = 1e-4f;

        private readonly Vector3 start;
        private readonly Vector3 end;
        private readonly Vector3 center;
        private readonly Vector3[] axes;
        private readonly Vector3 half;

        private PhysicsShape(Vector3 start, Vector3 end, float radius)
        {
            this.start = start;
            this.end = end;
            Radius = radius;
        }

        private PhysicsShape(Vector3 center, Vector3[] axes, Vector3 half)
        {
            this.center = center;
            this.axes = axes;
            this.half = half;
        }

        internal float Radius { get; }

        private bool IsBox => axes != null;

        internal static PhysicsShape Segment(Vector3 start, Vector3 end, float radius) => new PhysicsShape(start, end, radius);

        internal static PhysicsShape Point(Vector3 point, float radius) => new PhysicsShape(point, point, radius);

        internal static PhysicsShape Box(Vector3 center, Vector3 halfExtents, Quaternion rotation)
        {
            // A rotation left at its default (all zero) is no rotation.
            if (rotation.Equals(default(Quaternion)))
            {
                rotation = Quaternion.identity;
            }
            var half = new Vector3(Mathf.Abs(halfExtents.x), Mathf.Abs(halfExtents.y), Mathf.Abs(halfExtents.z));
            return new PhysicsShape(center, new[] { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward }, half);
        }

        // The world box around the shape.
        internal Bounds Bounds
        {
            get
            {
                if (IsBox)
                {
                    var extents = Vector3.zero;
                    for (var i = 0; i < 3; i++)
                    {
                        extents += new Vector3(Mathf.Abs(axes[i].x), Mathf.Abs(axes[i].y), Mathf.Abs(axes[i].z)) * half[i];
                    }
                    return new Bounds(center, extents * 2f);
                }
                var bounds = new Bounds(start, Vector3.zero);
                bounds.Encapsulate(end);
                return new Bounds(bounds.center, bounds.size + Vector3.one * (2f * Radius));
            }
        }

        internal PhysicsShape AxisAligned()
        {
            var bounds = Bounds;
            return Box(bounds.center, bounds.extents, Quaternion.identity);
        }

        internal PhysicsShape Moved(Vector3 offset) => IsBox
            ? new PhysicsShape(center + offset, axes, half)
            : new PhysicsShape(start + offset, end + offset, Radius);

        internal static bool BoundsMeet(Bounds a, Bounds b)
        {
            Vector3 aMin = a.min, aMax = a.max, bMin = b.min, bMax = b.max;
            return aMin.x <= bMax.x && bMin.x <= aMax.x && aMin.y <= bMax.y && bMin.y <= aMax.y && aMin.z <= bMax.z && bMin.z <= aMax.z;
        }

        // The shape's point nearest the position; a position inside is its own nearest point.
        internal Vector3 ClosestPoint(Vector3 position)
        {
            var core = CoreClosestPoint(position);
            var offset = position - core;
            return offset.magnitude <= Radius ? position : core + offset.normalized * Radius;
        }

        // Shapes that only touch don't overlap.
        internal bool Overlaps(PhysicsShape other) => Distance(other, out _, out _) < 0f;

        // The gap between the surfaces (negative: how deep they overlap), the normal pointing from
        // the other shape to this one, and the other shape's nearest point.
        internal float Distance(PhysicsShape other, out Vector3 normal, out Vector3 pointOnOther)
        {
            ClosestCores(this, other, out var onThis, out var onOther);
            var between = onThis - onOther;
            var coreGap = between.magnitude;
            if (coreGap > 1e-5f)
            {
                normal = between / coreGap;
                pointOnOther = onOther + normal * other.Radius;
                return coreGap - Radius - other.Radius;
            }
            pointOnOther = onOther;
            return -Penetration(other, out normal);
        }

        // Moves this shape along the direction (of unit length) until it meets the other, by
        // conservative advancement: the gap between convex shapes shrinks no faster than the speed
        // along the current normal, so stepping by gap over that speed never passes through.
        internal bool Sweep(Vector3 direction, float maxDistance, PhysicsShape other, out float distance, out Vector3 normal, out Vector3 point, out bool startsInside)
        {
            distance = 0f;
            startsInside = false;
            for (var i = 0; i < 64; i++)
            {
                var gap = Moved(direction * distance).Distance(other, out normal, out point);
                if (i == 0 && gap < -Skin)
                {
                    startsInside = true;
                    normal = -direction;
                    point = Vector3.zero;
                    return true;
                }
                var approach = -Vector3.Dot(direction, normal);
                if (gap <= Skin)
                {
                    return i > 0 || approach > 0f;
                }
                if (approach <= 1e-6f)
                {
                    return false;
                }
                distance += gap / approach;
                if (distance > maxDistance)
                {
                    return false;
                }
            }
            normal = -direction;
            point = Vector3.zero;
            return true;
        }

        private Vector3 CoreClosestPoint(Vector3 position)
        {
            if (IsBox)
            {
                var offset = position - center;
                var closest = center;
                for (var i = 0; i < 3; i++)
                {
                    closest += axes[i] * Mathf.Clamp(Vector3.Dot(offset, axes[i]), -half[i], half[i]);
                }
                return closest;
            }
            var segment = end - start;
            var length = segment.sqrMagnitude;
            return length > 0f ? start + segment * Mathf.Clamp01(Vector3.Dot(position - start, segment) / length) : start;
        }

        private static void ClosestCores(PhysicsShape a, PhysicsShape b, out Vector3 onA, out Vector3 onB)
        {
            if (!a.IsBox && !b.IsBox)
            {
                SegmentSegment(a.start, a.end, b.start, b.end, out onA, out onB);
            }
            else if (!a.IsBox)
            {
                SegmentBox(a.start, a.end, b, out onA, out onB);
            }
            else if (!b.IsBox)
            {
                SegmentBox(b.start, b.end, a, out onB, out onA);
            }
            else
            {
                // Two boxes that don't meet are nearest along an edge of one of them; boxes that
                // meet have an edge of one touching the other.
                var best = float.MaxValue;
                onA = a.center;
                onB = b.center;
                foreach (var (edgeOwner, other, flip) in new[] { (a, b, false), (b, a, true) })
                {
                    foreach (var (from, to) in edgeOwner.Edges())
                    {
                        SegmentBox(from, to, other, out var onEdge, out var onOther);
                        var gap = (onEdge - onOther).sqrMagnitude;
                        if (gap < best)
                        {
                            best = gap;
                            onA = flip ? onOther : onEdge;
                            onB = flip ? onEdge : onOther;
                        }
                    }
                }
            }
        }

        private IEnumerable<(Vector3, Vector3)> Edges()
        {
            for (var i = 0; i < 3; i++)
            {
                Vector3 u = axes[(i + 1) % 3] * half[(i + 1) % 3], v = axes[(i + 2) % 3] * half[(i + 2) % 3], along = axes[i] * half[i];
                foreach (var side in new[] { u + v, u - v, -u + v, -u - v })
                {
                    yield return (center + side - along, center + side + along);
                }
            }
        }

        // The nearest points of two segments (a point is a segment of equal ends).
        private static void SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 onFirst, out Vector3 onSecond)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s = 0f, t = 0f;
            if (a <= 1e-12f && e > 1e-12f)
            {
                t = Mathf.Clamp01(f / e);
            }
            else if (a > 1e-12f)
            {
                var c = Vector3.Dot(d1, r);
                if (e <= 1e-12f)
                {
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    var b = Vector3.Dot(d1, d2);
                    var denominator = a * e - b * b;
                    s = denominator > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denominator) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            onFirst = p1 + d1 * s;
            onSecond = p2 + d2 * t;
        }

        // The gap from a point of the segment to the box is convex along the segment, so a golden
        // section search finds its least.
        private static void SegmentBox(Vector3 from, Vector3 to, PhysicsShape box, out Vector3 onSegment, out Vector3 onBox)
        {
            float Gap(float t)
            {
                var point = Vector3.LerpUnclamped(from, to, t);
                return (point - box.CoreClosestPoint(point)).sqrMagnitude;
            }

            const float ratio = 0.618034f;
            float low = 0f, high = 1f;
            float x1 = high - ratio, x2 = low + ratio;
            float g1 = Gap(x1), g2 = Gap(x2);
            for (var i = 0; i < 40 && (to - from).sqrMagnitude > 0f; i++)
            {
                if (g1 <= g2)
                {
                    high = x2;
                    x2 = x1;
                    g2 = g1;
                    x1 = high - ratio * (high - low);
                    g1 = Gap(x1);
                }
                else
                {
                    low = x1;
                    x1 = x2;
                    g1 = g2;
                    x2 = low + ratio * (high - low);
                    g2 = Gap(x2);
                }
            }
            var best = (to - from).sqrMagnitude > 0f ? (low + high) * 0.5f : 0f;
            foreach (var end in new[] { 0f, 1f })
            {
                if (Gap(end) < Gap(best))
                {
                    best = end;
                }
            }
            onSegment = Vector3.LerpUnclamped(from, to, best);
            onBox = box.CoreClosestPoint(onSegment);
        }

        // Where the cores meet: the least push out over the separating axes of the two cores (the
        // boxes' faces and the crossings of their edges and segments).
        private float Penetration(PhysicsShape other, out Vector3 normal)
        {
            var candidates = new List<Vector3>();
            var ownEdges = EdgeDirections();
            var otherEdges = other.EdgeDirections();
            if (IsBox)
            {
                candidates.AddRange(axes);
            }
            if (other.IsBox)
            {
                candidates.AddRange(other.axes);
            }
            foreach (var a in ownEdges)
            {
                foreach (var b in otherEdges)
                {
                    var cross = Vector3.Cross(a, b);
                    if (cross.sqrMagnitude > 1e-8f)
                    {
                        candidates.Add(cross.normalized);
                    }
                }
            }
            if (candidates.Count == 0)
            {
                // Points and parallel segments: any direction across them.
                var along = ownEdges.Count > 0 ? ownEdges[0] : otherEdges.Count > 0 ? otherEdges[0] : Vector3.right;
                var across = Vector3.Cross(along, Mathf.Abs(along.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                candidates.Add(across);
                candidates.Add(Vector3.Cross(along, across).normalized);
            }

            var least = float.MaxValue;
            normal = Vector3.up;
            foreach (var axis in candidates)
            {
                Project(axis, out var ownMin, out var ownMax);
                other.Project(axis, out var otherMin, out var otherMax);
                foreach (var (push, sign) in new[] { (otherMax - ownMin, 1f), (ownMax - otherMin, -1f) })
                {
                    if (push < least)
                    {
                        least = push;
                        normal = axis * sign;
                    }
                }
            }
            return least + Radius + other.Radius;
        }

        private List<Vector3> EdgeDirections()
        {
            var directions = new List<Vector3>();
            if (IsBox)
            {
                directions.AddRange(axes);
            }
            else if ((end - start).sqrMagnitude > 1e-12f)
            {
                directions.Add((end - start).normalized);
            }
            return directions;
        }

        private void Project(Vector3 axis, out float min, out float max)
        {
            if (IsBox)
            {
                var middle = Vector3.Dot(center, axis);
                var reach = 0f;
                for (var i = 0; i < 3; i++)
                {
                    reach += half[i] * Mathf.Abs(Vector3.Dot(axes[i], axis));
                }
                min = middle - reach;
                max = middle + reach;
                return;
            }
            float a = Vector3.Dot(start, axis), b = Vector3.Dot(end, axis);
            min = Mathf.Min(a, b);
            max = Mathf.Max(a, b);
        }
    }
}
