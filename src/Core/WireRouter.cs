using System;
using System.Collections.Generic;
using System.Drawing;

namespace Eel.Core
{
    /// <summary>
    /// Turns a wire's two ends and the breaks the caller has agreed into the
    /// points it is actually drawn through.
    /// </summary>
    public static class WireRouter
    {
        /// <summary>
        /// A wire whose two ends differ in height by no more than this, and
        /// which runs a long way across, is drawn as the straight line between
        /// them rather than a jog too small to see.
        /// </summary>
        public const float NearlyLevel = 9f;
        /// <summary>
        /// Tolerance of Level and Same, so points closer than this count as aligned or identical.
        /// </summary>
        const float Epsilon = 0.01f;

        public static List<PointF> Straight(PointF source, PointF target)
        {
            return new List<PointF> { source, target };
        }

        /// <summary>
        /// A wire through the breaks it has been agreed, in order.
        /// 
        /// A wire with no breaks that is nearly level and runs well over three
        /// times its rise across is drawn straight; otherwise it jogs once,
        /// halfway across, where its ends are at different heights. A wire
        /// with breaks is drawn through them in order, turning a corner
        /// wherever two points are neither level nor plumb.
        /// </summary>
        public static List<PointF> Route(
            PointF source,
            PointF target,
            IReadOnlyList<PointF> waypoints)
        {
            var route = new List<PointF> { source };

            if (waypoints == null || waypoints.Count == 0)
            {
                float dy = Math.Abs(source.Y - target.Y);

                // Nearly level and a long way across: one straight run of
                // wire with no jog on either end.
                if (dy <= NearlyLevel && Math.Abs(source.X - target.X) > dy * 3)
                    return Straight(source, target);

                // Ends at the same height need no jog, so the route is just the two ends.
                if (!Level(source.Y, target.Y))
                {
                    // The jog is always at the midpoint; this route does not look at obstacles.
                    float midX = (source.X + target.X) * 0.5f;
                    route.Add(new PointF(midX, source.Y));
                    route.Add(new PointF(midX, target.Y));
                }

                route.Add(target);
                return route;
            }

            // Each leg goes across and then up or down, except the last, which
            // goes up or down first so that the wire arrives at its target
            // level.
            var points = new List<PointF> { source };
            points.AddRange(waypoints);
            points.Add(target);

            for (int i = 0; i < points.Count - 1; i++)
            {
                var a = points[i];
                var b = points[i + 1];
                bool last = i == points.Count - 2;

                if (!Level(a.X, b.X) && !Level(a.Y, b.Y))
                    route.Add(last ? new PointF(a.X, b.Y) : new PointF(b.X, a.Y));

                route.Add(b);
            }

            // Simplify removes corner points that were added on legs that were already level or
            // plumb.
            return Simplify(route);
        }

        /// <summary>
        /// Drops points that lie in a straight line with their neighbours, so
        /// that an L-shaped jog comes out as an L and not as L-with-a-midpoint.
        /// 
        /// Never drops either end, and leaves kinks alone.
        /// </summary>
        public static List<PointF> Simplify(IReadOnlyList<PointF> points)
        {
            var keep = new List<PointF>();
            if (points == null || points.Count == 0) return keep;

            keep.Add(points[0]);

            // Compared against the last kept point, not the previous input point, so a run of
            // several collinear points shrinks to its two ends.
            for (int i = 1; i < points.Count - 1; i++)
            {
                var prev = keep[keep.Count - 1];
                var mid = points[i];
                var next = points[i + 1];

                // A point on top of the last kept one adds nothing.
                if (Same(prev, mid)) continue;

                bool collinearX = Level(prev.X, mid.X) && Level(mid.X, next.X);
                bool collinearY = Level(prev.Y, mid.Y) && Level(mid.Y, next.Y);

                // Only a point where the direction changes is kept, which is also why kinks
                // survive.
                if (!collinearX && !collinearY)
                    keep.Add(mid);
            }

            var last = points[points.Count - 1];
            // If the last kept point sits on the target it is not doubled; a single input point
            // comes back as that one point.
            if (keep.Count == 0 || !Same(keep[keep.Count - 1], last))
                keep.Add(last);

            return keep;
        }

        static bool Level(float a, float b)
        {
            // Both differences are tested so the result does not depend on the order of a and b;
            // equal to |a - b| < Epsilon.
            return a - b < Epsilon && b - a < Epsilon;
        }

        static bool Same(PointF a, PointF b)
        {
            return Level(a.X, b.X) && Level(a.Y, b.Y);
        }
    }

    /// <summary>
    /// Spreads the runs of settled routes apart, so that no two wires lie
    /// along the same lane, and reports the overlaps that remain.
    /// </summary>
    public static class WireSpacing
    {
        /// <summary>
        /// Same size as WireNetwork's Apart and used by WireRoom to size its cuts, so changing it
        /// moves both.
        /// </summary>
        public const float MinGap = 14f;

        const int MaxSteps = 12;    // whole gaps a jog may go up or down
        const float Stub = 12f;     // out of a port before a jog is allowed
        const float Breathing = 6f;
        const float WorthAJog = 30f;    // a run this long in someone's way is worth a jog

        // What the last Spread did, for the build log.
        /// <summary>bend points moved off a shared lane</summary>
        public static int Moved;

        /// <summary>Moves that were wanted but would have crossed a component.</summary>
        public static int BlockedByComponents;

        /// <summary>
        /// Runs that had somewhere clear of components to go, but nowhere
        /// further from the other lanes than where they already were.
        /// </summary>
        public static int NoRoomLeft;

        /// <summary>Points that were already clear of the lines they would have joined.</summary>
        public static int AlreadyClear;

        /// <summary>
        /// Spaces the middle of each wire out from the middles of the others.
        /// 
        /// Each route runs port out, across, and port in. Its first and last
        /// point have to stay exactly where they are - that is where the wire
        /// meets a component. Any run between them may be sharing a lane
        /// with another wire: several wires that each travel for tens of units
        /// at the same height collapse into one line and nothing in the
        /// drawing distinguishes them.
        /// 
        /// Inner runs are moved sideways to where they are furthest from the
        /// lanes already claimed, and a level run straight out of either port
        /// that lies along another wire is given a jog of its own.
        /// </summary>
        public static void Spread(
            IReadOnlyList<List<PointF>> routes,
            IReadOnlyList<RectangleF> obstacles)
        {
            Moved = AlreadyClear = NoRoomLeft = BlockedByComponents = 0;
            // With fewer than two routes nothing can share a lane.
            if (routes == null || routes.Count < 2) return;

            // Straight wires go in first, so that no middle point is free to
            // land on top of one.
            var vertical = new List<Lane>();
            var horizontal = new List<Lane>();

            foreach (var route in routes)
            {
                // Two-point routes are claimed first and never moved, so the wires spread later
                // have to avoid them.
                if (route != null && route.Count == 2) Claim(route, vertical, horizontal);
            }

            foreach (var route in routes)
            {
                // Two-point routes were claimed above; routes of three points have only stubs and
                // just take the Jog checks.
                if (route == null || route.Count < 3) continue;

                // Only components near this wire matter for its clearance
                // tests.
                var nearby = Nearby(route, obstacles);

                // The wire's own two ends identify the lanes that are its own,
                // so that none of them is counted against it.
                var skip = new[] { route[0], route[route.Count - 1] };

                // Skip the first and last segments - they are port stubs and
                // have to stay level and straight out of the component.
                for (int i = 1; i <= route.Count - 3; i++)
                {
                    var a = route[i];
                    var b = route[i + 1];

                    // Shift moves both points of segment i, so the next segment, which starts at
                    // route[i + 1], is tested at its new position.
                    if (Level(a.X, b.X))
                        Shift(route, i, vertical, nearby, isVertical: true, skip: skip);
                    else if (Level(a.Y, b.Y))
                        Shift(route, i, horizontal, nearby, isVertical: false, skip: skip);
                }

                // The stubs either end, though: Shift never moves them, so a
                // stub lying along another wire is given a jog here.
                Jog(route, 0, vertical, horizontal, nearby, skip);
                // Run after the start jog, which may have inserted points, so Count - 2 still
                // finds the last stub.
                Jog(route, route.Count - 2, vertical, horizontal, nearby, skip);

                // Claimed only after all its own moves, so later routes avoid its final shape and
                // earlier ones knew nothing of it.
                Claim(route, vertical, horizontal);
            }
        }

        /// <summary>
        /// Gives the level run straight out of a port a jog of its own where
        /// it lies along another wire for WorthAJog or more: out by Stub,
        /// up or down by a whole number of gaps, and across at the new height
        /// to where the run used to end.
        /// 
        /// Every lane the jog would run along is tested, and both new legs
        /// are tested against the components, before anything is moved.
        /// </summary>
        static void Jog(
            List<PointF> route,
            int s,
            List<Lane> vertical,
            List<Lane> horizontal,
            IReadOnlyList<RectangleF> obstacles,
            PointF[] ends)
        {
            PointF port = s == 0 ? route[0] : route[route.Count - 1];
            PointF lands = s == 0 ? route[1] : route[route.Count - 2];

            if (!Level(port.Y, lands.Y)) return;

            // Which way the stub runs out of the port, +1 to the right and -1 to the left.
            int across = Math.Sign(lands.X - port.X);
            if (across == 0) return;

            float lo = Math.Min(port.X, lands.X);
            float hi = Math.Max(port.X, lands.X);
            // A jog needs Stub at the port plus room for the new legs; shorter stubs are left
            // alone.
            if (hi - lo < 42f) return;   // too short to take a jog

            // A stub that does not lie along anyone else's wire for long is
            // left as it is.
            if (Alongside(horizontal, port.Y, lo, hi, ends[0], ends[1]) < WorthAJog) return;

            // The new bend Stub away from the port, so the wire still leaves the component level.
            float shoulder = port.X + across * Stub;

            for (int step = 1; step <= MaxSteps; step++)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    // Tries one gap up, one gap down, then two of each and so on, out to MaxSteps
                    // gaps either way, and takes the first height that passes every test.
                    float at = port.Y + side * step * MinGap;
                    float near = Math.Min(shoulder, lands.X);
                    float far = Math.Max(shoulder, lands.X);

                    // Any sharing at all on the new level rules the height out.
                    if (Alongside(horizontal, at, near, far, ends[0], ends[1]) > 0f) continue;
                    if (!Free(vertical, shoulder,
                        Math.Min(port.Y, at), Math.Max(port.Y, at), ends[0], ends[1])) continue;

                    var out1 = new PointF(shoulder, port.Y);
                    var level = new PointF(shoulder, at);
                    var on = new PointF(lands.X, at);

                    if (!Clear(out1, level, obstacles)) continue;
                    if (!Clear(level, on, obstacles)) continue;

                    // Out, across, in: the point the stub used to land on is
                    // moved to the new height rather than doubled up.
                    if (s == 0)
                    {
                        // The stub's old landing point is lifted to the new height first; the two
                        // inserts at index 1 then give port, out1, level, on.
                        route[1] = on;
                        route.Insert(1, level);
                        route.Insert(1, out1);
                    }
                    else
                    {
                        // Same order at the far end: the inserts before the port give on, level,
                        // out1, port.
                        route[route.Count - 2] = on;
                        route.Insert(route.Count - 1, level);
                        route.Insert(route.Count - 1, out1);
                    }

                    return;
                }
            }
        }

        /// <summary>How far a run lies along the nearest other lane within a gap of it.</summary>
        static float Alongside(
            List<Lane> lanes, float at, float from, float to, PointF endA, PointF endB)
        {
            float worst = 0;
            foreach (var lane in lanes)
            {
                // Only lanes closer than one gap count as alongside.
                if (Math.Abs(lane.At - at) >= MinGap) continue;
                // Lanes of wires sharing either end are skipped, which also covers this wire's own
                // claimed runs.
                if (lane.Shares(endA, endB)) continue;

                float overlap = Math.Min(lane.To, to) - Math.Max(lane.From, from);
                if (overlap > worst) worst = overlap;
            }
            return worst;
        }

        static void Shift(
            List<PointF> route,
            int s,
            List<Lane> lanes,
            IReadOnlyList<RectangleF> obstacles,
            bool isVertical,
            PointF[] skip)
        {
            var a = route[s];
            var b = route[s + 1];

            float at = isVertical ? a.X : a.Y;
            float from = isVertical ? Math.Min(a.Y, b.Y) : Math.Min(a.X, b.X);
            float to = isVertical ? Math.Max(a.Y, b.Y) : Math.Max(a.X, b.X);

            // Already in its own lane.
            if (Free(lanes, at, from, to, skip[0], skip[1])) { AlreadyClear++; return; }

            float bestAt = at;
            float bestRoom = Room(lanes, at, from, to, skip[0], skip[1]);
            bool movedTo = false;

            // Seven-unit steps either side, keeping the one furthest from any
            // lane already claimed.
            for (int step = 1; step <= 24; step++)
            {
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    float candidate = at + sign * step * 7f;

                    var p1 = isVertical
                        ? new PointF(candidate, a.Y)
                        : new PointF(a.X, candidate);
                    var p2 = isVertical
                        ? new PointF(candidate, b.Y)
                        : new PointF(b.X, candidate);

                    if (!Clear(p1, p2, obstacles)) continue;
                    // The neighbouring segments that stretch with the move must clear components
                    // too.
                    if (!Clear(route[s - 1], p1, obstacles)) continue;
                    if (s + 2 < route.Count && !Clear(p2, route[s + 2], obstacles)) continue;

                    // Records that somewhere clear of components existed, so a run that stays put
                    // is counted under NoRoomLeft and not BlockedByComponents.
                    movedTo = true;

                    // How close the candidate still comes to a lane already
                    // claimed.
                    float sharing = Room(lanes, candidate, from, to, skip[0], skip[1]);
                    // Only a strictly better distance is kept, so ties go to the smaller step.
                    if (sharing <= bestRoom) continue;

                    bestAt = candidate;
                    bestRoom = sharing;
                    // Stops on the first candidate at least a full gap from every lane.
                    if (sharing >= MinGap) break;
                }

                // A fully clear lane needs no ring larger than this one.
                if (bestRoom >= MinGap) break;
            }

            // No candidate beat the current position, so nothing moves.
            if (Math.Abs(bestAt - at) < 0.01f)
            {
                if (movedTo) NoRoomLeft++;
                else BlockedByComponents++;
                return;
            }

            Moved++;
            // Both ends move together so the run stays level or plumb; the neighbouring segments
            // stretch to meet it.
            route[s] = isVertical ? new PointF(bestAt, a.Y) : new PointF(a.X, bestAt);
            route[s + 1] = isVertical ? new PointF(bestAt, b.Y) : new PointF(b.X, bestAt);
        }

        /// <summary>
        /// How far the nearest other lane running alongside this one lies from
        /// it - MaxValue where nothing else runs along it at all.
        /// </summary>
        static float Room(
            List<Lane> lanes, float at, float from, float to,
            PointF endA, PointF endB)
        {
            float worst = float.MaxValue;

            foreach (var lane in lanes)
            {
                // Lanes overlapping by less than a unit along the run are not counted, so
                // end-to-end touches are left out.
                if (lane.To - from < 1f || to - lane.From < 1f) continue;
                if (lane.Shares(endA, endB)) continue;

                float apart = Math.Abs(lane.At - at);
                if (apart < worst) worst = apart;
            }

            return worst;
        }

        static bool Free(List<Lane> lanes, float at, float from, float to,
            PointF endA, PointF endB)
        {
            for (int i = 0; i < lanes.Count; i++)
            {
                var lane = lanes[i];

                if (Math.Abs(lane.At - at) >= MinGap) continue;
                if (lane.Shares(endA, endB)) continue;

                // Same one-unit overlap rule as Room, so Free and Room agree about which lanes
                // meet.
                if (lane.To - from < 1f || to - lane.From < 1f) continue;
                return false;
            }
            return true;
        }

        static void Claim(List<PointF> route, List<Lane> vertical, List<Lane> horizontal)
        {
            for (int i = 0; i < route.Count - 1; i++)
            {
                var a = route[i];
                var b = route[i + 1];

                // The two endpoints a lane touches identify it, so it can tell
                // its own wire's other segments apart from everyone else's
                // without any fractional offset on the line coordinate itself.
                var endA = route[0];
                // Every segment of a route carries the same two ends, so any of them identifies
                // the whole wire.
                var endB = route[route.Count - 1];

                if (Level(a.X, b.X))
                    vertical.Add(new Lane(a.X,
                        Math.Min(a.Y, b.Y), Math.Max(a.Y, b.Y), endA, endB));
                else if (Level(a.Y, b.Y))
                    horizontal.Add(new Lane(a.Y,
                        Math.Min(a.X, b.X), Math.Max(a.X, b.X), endA, endB));
            }
        }

        /// <summary>
        /// Only the components the route could possibly touch - those whose
        /// bounds overlap the route's own, pushed out far enough that a jog
        /// that has to go round one of them still tests against it.
        /// </summary>
        static List<RectangleF> Nearby(List<PointF> route, IReadOnlyList<RectangleF> obstacles)
        {
            var nearby = new List<RectangleF>();
            if (obstacles == null || obstacles.Count == 0) return nearby;

            float minX = float.MaxValue, minY = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue;

            foreach (var p in route)
            {
                if (p.X < minX) minX = p.X;
                if (p.X > maxX) maxX = p.X;
                if (p.Y < minY) minY = p.Y;
                if (p.Y > maxY) maxY = p.Y;
            }

            // Bounds are padded by 170 units, larger than Shift's furthest candidate of 168 and
            // Jog's furthest height of 12 * 14 = 168, so every leg that can be tested meets the
            // boxes it might cross.
            float pad = 170f;
            var box = RectangleF.FromLTRB(
                minX - pad, minY - pad, maxX + pad, maxY + pad);

            foreach (var obstacle in obstacles)
            {
                if (obstacle.IntersectsWith(box)) nearby.Add(obstacle);
            }

            return nearby;
        }

        static bool Clear(PointF a, PointF b, IReadOnlyList<RectangleF> obstacles)
        {
            if (obstacles == null || obstacles.Count == 0) return true;

            // Wires are kept 6 units away from components as well as off them.
            float clearance = 6f;
            var inflated = new List<RectangleF>(obstacles.Count);
            foreach (var obstacle in obstacles)
            {
                var box = obstacle;
                box.Inflate(clearance, clearance);
                inflated.Add(box);
            }

            // The same segment test the router itself uses, rather than a
            // second geometry to disagree with it.
            return WireAvoidance.IsClear(new PointF[] { a, b }, inflated);
        }

        static bool Meet(PointF p, PointF q)
        {
            // Same half-unit tolerance as Lane.Same, looser than Level's.
            return Math.Abs(p.X - q.X) < 0.5f && Math.Abs(p.Y - q.Y) < 0.5f;
        }

        static bool Level(float a, float b)
        {
            return Math.Abs(a - b) < 0.01f;
        }

        /// <summary>
        /// Every pair of parallel runs, on two wires that do not share an end,
        /// that lie closer than a gap apart for a unit or more - longest first.
        /// </summary>
        public static List<Overlap> Audit(IReadOnlyList<List<PointF>> routes)
        {
            var found = new List<Overlap>();
            if (routes == null) return found;

            for (int i = 0; i < routes.Count; i++)
            {
                for (int j = i + 1; j < routes.Count; j++)
                {
                    var first = routes[i];
                    var second = routes[j];
                    if (first == null || second == null || first.Count < 2 || second.Count < 2) continue;

                    // Wires that share an end are meant to meet there.
                    var firstStart = first[0];
                    var firstEnd = first[first.Count - 1];
                    var secondStart = second[0];
                    var secondEnd = second[second.Count - 1];
                    // Pairs of wires that meet at any end are left out entirely, not just their
                    // parts near the shared end.
                    if (Meet(firstStart, secondStart) || Meet(firstStart, secondEnd)
                        || Meet(firstEnd, secondStart) || Meet(firstEnd, secondEnd)) continue;

                    for (int a = 0; a < first.Count - 1; a++)
                    {
                        for (int b = 0; b < second.Count - 1; b++)
                        {
                            var a0 = first[a];
                            var a1 = first[a + 1];
                            var b0 = second[b];
                            var b1 = second[b + 1];

                            // Only parallel pairs are compared, so crossings never show up as
                            // overlaps.
                            bool vertical = Level(a0.X, a1.X) && Level(b0.X, b1.X);
                            bool horizontal = Level(a0.Y, a1.Y) && Level(b0.Y, b1.Y);
                            if (!vertical && !horizontal) continue;

                            float at = vertical ? a0.X : a0.Y;
                            float other = vertical ? b0.X : b0.Y;
                            float apart = Math.Abs(at - other);
                            // Spacing of exactly MinGap is not an overlap.
                            if (apart >= MinGap) continue;

                            float firstFrom = vertical ? a0.Y : a0.X;
                            float firstTo = vertical ? a1.Y : a1.X;
                            float secondFrom = vertical ? b0.Y : b0.X;
                            float secondTo = vertical ? b1.Y : b1.X;

                            float start = Math.Max(Math.Min(firstFrom, firstTo), Math.Min(secondFrom, secondTo));
                            float end = Math.Min(Math.Max(firstFrom, firstTo), Math.Max(secondFrom, secondTo));
                            // Overlaps shorter than a unit, which include touching ends, are not
                            // reported.
                            if (end - start < 1f) continue;

                            found.Add(new Overlap
                            {
                                Vertical = vertical,
                                At = at,
                                Apart = apart,
                                Length = end - start,
                                EitherIsLeg = a == 0 || a == first.Count - 2 || b == 0 || b == second.Count - 2
                            });
                        }
                    }
                }
            }

            // Longest first; equal lengths keep no particular order.
            found.Sort((x, y) => y.Length.CompareTo(x.Length));
            return found;
        }

        struct Lane
        {
            public readonly float At;
            public readonly float From;
            public readonly float To;
            public readonly PointF A;
            public readonly PointF B;

            public Lane(float at, float from, float to, PointF a, PointF b)
            {
                At = at;
                From = from;
                To = to;
                A = a;
                B = b;
            }

            /// <summary>Whether this lane belongs to the wire with these two ends.</summary>
            public bool Shares(PointF a, PointF b)
            {
                // True when either end matches, so wires sharing a port are treated as the same
                // wire.
                return Same(A, a) || Same(A, b) || Same(B, a) || Same(B, b);
            }

            static bool Same(PointF p, PointF q)
            {
                return Math.Abs(p.X - q.X) < 0.5f && Math.Abs(p.Y - q.Y) < 0.5f;
            }
        }

        public struct Overlap
        {
            /// <summary>Whether the two runs go up and down rather than across.</summary>
            public bool Vertical;

            /// <summary>The line the first of the two runs lies on.</summary>
            public float At;

            /// <summary>How far apart the two runs are.</summary>
            public float Apart;

            /// <summary>How far they run alongside each other.</summary>
            public float Length;

            /// <summary>Whether either run is the first or last segment of its wire.</summary>
            public bool EitherIsLeg;
        }
    }
}
