/*
 * Keeps hand-placed waypoints attached to wire endpoints that move. The anchors record where the
 * source and target stood when the waypoints were last valid, and Resolve shifts each waypoint by
 * a blend of the two endpoint displacements. Rebase writes that shift into the stored list and
 * records the new endpoints, Fix records them without moving anything, and Forget clears anchors
 * only when no waypoints remain.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Eel.Core
{
    public static class WireAnchors
    {
        public static List<PointF> Resolve(IReadOnlyList<PointF> waypoints, PointF? sourceAnchor, PointF? targetAnchor, PointF source, PointF target)
        {
            var result = new List<PointF>();
            if (waypoints == null || waypoints.Count == 0) return result;
            // Without both anchors there is no baseline to measure movement against, so the
            // waypoints come back unchanged.
            if (!sourceAnchor.HasValue || !targetAnchor.HasValue)
            {
                result.AddRange(waypoints);
                return result;
            }

            var from = new PointF(source.X - sourceAnchor.Value.X, source.Y - sourceAnchor.Value.Y);
            var to = new PointF(target.X - targetAnchor.Value.X, target.Y - targetAnchor.Value.Y);
            for (int i = 0; i < waypoints.Count; i++)
            {
                // Weights run evenly between the ends and never reach 0 or 1: with two waypoints t
                // is 1/3 and 2/3, so if only the source moved by (30,0) they shift by 20 and 10.
                float t = (i + 1f) / (waypoints.Count + 1f);
                result.Add(new PointF(
                    waypoints[i].X + from.X + (to.X - from.X) * t,
                    waypoints[i].Y + from.Y + (to.Y - from.Y) * t));
            }
            return result;
        }

        public static void Rebase(WireStyle style, PointF source, PointF target)
        {
            if (style == null) return;
            if (style.Waypoints.Count > 0)
            {
                // Resolve reads the old anchors, so it must run before they are overwritten below.
                var rebased = Resolve(style.Waypoints, style.SourceAnchor, style.TargetAnchor, source, target);
                style.Waypoints.Clear();
                style.Waypoints.AddRange(rebased);
            }
            style.SourceAnchor = source;
            style.TargetAnchor = target;
        }

        public static void Fix(WireStyle style, PointF source, PointF target)
        {
            if (style == null) return;
            style.SourceAnchor = source;
            style.TargetAnchor = target;
        }

        public static void Forget(WireStyle style)
        {
            if (style == null || style.Waypoints.Count > 0) return;
            style.SourceAnchor = null;
            style.TargetAnchor = null;
        }
    }
}
