/*
 * Supplies the geometry for editing a wire route by pointer. Build places a Move handle on the
 * route nearest each stored waypoint and an Insert handle at the middle of every segment, and
 * TryHit picks which handle a pointer lands on. The other helpers measure Euclidean length along a
 * polyline, convert between arc-length positions, fractions and points, and find closest points.
 * InsertIndex uses these to decide where a new waypoint belongs in the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Eel.Core
{
    /// <summary>
    /// Index is the waypoint's position in the waypoint list for a Move handle, and the route
    /// segment it sits on for an Insert handle.
    /// </summary>
    public readonly struct WireHandle
    {
        public readonly WireHandleKind Kind;
        public readonly PointF Position;
        public readonly int Index;

        public WireHandle(WireHandleKind kind, PointF position, int index)
        {
            Kind = kind;
            Position = position;
            Index = index;
        }
    }

    public static class WireHandles
    {
        /// <summary>
        /// Move handles come first and sit on the route at the point nearest each waypoint, so a
        /// waypoint off the drawn route still gets a handle on it. Insert handles follow, one per
        /// segment midpoint.
        /// </summary>
        public static List<WireHandle> Build(IReadOnlyList<PointF> route, IReadOnlyList<PointF> waypoints)
        {
            var handles = new List<WireHandle>();
            if (route == null || route.Count < 2) return handles;

            if (waypoints != null)
            {
                for (int i = 0; i < waypoints.Count; i++)
                    handles.Add(new WireHandle(WireHandleKind.Move, ClosestPointOn(route, waypoints[i]), i));
            }

            for (int i = 0; i < route.Count - 1; i++)
                handles.Add(new WireHandle(WireHandleKind.Insert, Midpoint(route[i], route[i + 1]), i));
            return handles;
        }

        public static bool TryHit(IReadOnlyList<WireHandle> handles, PointF point, float radius, out WireHandle hit)
        {
            hit = default;
            if (handles == null) return false;

            float best = float.MaxValue;
            bool found = false;
            foreach (var handle in handles)
            {
                float distance = Distance(handle.Position, point);
                if (distance > radius) continue;
                // Within the radius a Move handle beats an Insert handle and an Insert never
                // replaces a Move; among handles of one kind the nearest wins, and an exact tie
                // keeps the earlier one.
                bool wins = !found
                    || (handle.Kind == WireHandleKind.Move && hit.Kind == WireHandleKind.Insert)
                    || (handle.Kind == hit.Kind && distance < best);
                if (!wins) continue;
                hit = handle;
                best = distance;
                found = true;
            }
            return found;
        }

        public static PointF Midpoint(IReadOnlyList<PointF> route)
        {
            return PointAlong(route, 0.5f);
        }

        public static float TotalLength(IReadOnlyList<PointF> route)
        {
            if (route == null || route.Count < 2) return 0;
            float total = 0;
            for (int i = 0; i < route.Count - 1; i++)
                total += Distance(route[i], route[i + 1]);
            return total;
        }

        /// <summary>
        /// Walks Euclidean segment lengths up to the clamped fraction of the total: on
        /// (0,0),(10,0),(10,10) a fraction of 0.75 targets 15, passes the first segment's 10 and
        /// lands halfway along the second at (10,5).
        /// </summary>
        public static PointF PointAlong(IReadOnlyList<PointF> route, float fraction)
        {
            if (route == null || route.Count == 0) return PointF.Empty;
            if (route.Count == 1) return route[0];

            float total = TotalLength(route);
            // A route of near-zero length has no direction to walk, so its first point is
            // returned.
            if (total < 0.001f) return route[0];

            fraction = Math.Max(0f, Math.Min(1f, fraction));
            float target = total * fraction;
            float walked = 0;
            for (int i = 0; i < route.Count - 1; i++)
            {
                float length = Distance(route[i], route[i + 1]);
                if (walked + length >= target)
                {
                    float t = length < 0.001f ? 0f : (target - walked) / length;
                    return new PointF(
                        route[i].X + (route[i + 1].X - route[i].X) * t,
                        route[i].Y + (route[i + 1].Y - route[i].Y) * t);
                }
                walked += length;
            }
            return route[route.Count - 1];
        }

        public static float FractionAlong(IReadOnlyList<PointF> route, PointF point)
        {
            float total = TotalLength(route);
            // A zero-length route reports the middle rather than dividing by zero.
            if (total < 0.001f) return 0.5f;
            return Math.Max(0f, Math.Min(1f, PositionAlong(route, point) / total));
        }

        public static float DistanceToRoute(PointF point, IReadOnlyList<PointF> route)
        {
            if (route == null || route.Count == 0) return float.MaxValue;
            if (route.Count == 1) return Distance(route[0], point);

            float best = float.MaxValue;
            for (int i = 0; i < route.Count - 1; i++)
            {
                var closest = ClosestOnSegment(route[i], route[i + 1], point);
                best = Math.Min(best, Distance(closest, point));
            }
            return best;
        }

        public static PointF ClosestPointOn(IReadOnlyList<PointF> route, PointF point)
        {
            if (route == null || route.Count == 0) return point;
            if (route.Count == 1) return route[0];

            var best = route[0];
            float bestDistance = float.MaxValue;
            for (int i = 0; i < route.Count - 1; i++)
            {
                var candidate = ClosestOnSegment(route[i], route[i + 1], point);
                float distance = Distance(candidate, point);
                if (distance < bestDistance)
                {
                    best = candidate;
                    bestDistance = distance;
                }
            }
            return best;
        }

        /// <summary>
        /// Returns the arc length from the route start to the closest point on the route; when two
        /// segments are equally close the earlier one wins because the comparison is strict.
        /// </summary>
        public static float PositionAlong(IReadOnlyList<PointF> route, PointF point)
        {
            if (route == null || route.Count < 2) return 0;

            float walked = 0;
            float best = 0;
            float bestGap = float.MaxValue;
            for (int i = 0; i < route.Count - 1; i++)
            {
                var a = route[i];
                var b = route[i + 1];
                var closest = ClosestOnSegment(a, b, point);
                float gap = Distance(closest, point);
                if (gap < bestGap)
                {
                    bestGap = gap;
                    best = walked + Distance(a, closest);
                }
                walked += Distance(a, b);
            }
            return best;
        }

        /// <summary>
        /// Counts waypoints from the front until one lies farther along the route than the point,
        /// so with waypoints at arc positions 20 and 60 a point at 40 gets index 1. This follows
        /// route order only when the waypoints are listed in that order.
        /// </summary>
        public static int InsertIndex(IReadOnlyList<PointF> route, IReadOnlyList<PointF> waypoints, PointF point)
        {
            if (waypoints == null || waypoints.Count == 0) return 0;
            float distance = PositionAlong(route, point);
            int index = 0;
            foreach (var waypoint in waypoints)
            {
                if (PositionAlong(route, waypoint) > distance) break;
                index++;
            }
            return index;
        }

        static PointF Midpoint(PointF a, PointF b)
        {
            return new PointF((a.X + b.X) * 0.5f, (a.Y + b.Y) * 0.5f);
        }

        static PointF ClosestOnSegment(PointF a, PointF b, PointF p)
        {
            float dx = b.X - a.X;
            float dy = b.Y - a.Y;
            float lengthSq = dx * dx + dy * dy;
            // A degenerate segment has no direction to project onto, so its start is the closest
            // point.
            if (lengthSq < 1e-6f) return a;

            // t is the point's projection onto the segment as a fraction of its length, clamped so
            // the result stays between the ends.
            float t = ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSq;
            t = Math.Max(0f, Math.Min(1f, t));
            return new PointF(a.X + dx * t, a.Y + dy * t);
        }

        static float Distance(PointF a, PointF b)
        {
            float dx = a.X - b.X;
            float dy = a.Y - b.Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
