using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;

namespace Eel.Core
{
    /// <summary>
    /// The real common case is every output feeding every input: ten sources,
    /// thirteen sinks, one hundred and thirty cables. Routed one at a time each
    /// is sensible on its own and several end up lying along the same lane.
    /// 
    /// The road a wire takes is worth no more than the spacing the wires nearest
    /// it get afterwards. An early wire taking the shortest line leaves nothing
    /// for the ones behind, however well the later ones move. So the cost of
    /// taking a road is said to every router while it is finding the others:
    /// anything that would have to share it pays for the share first.
    /// 
    /// It is not a search afterwards. A wire already settled can still be moved,
    /// but only a wire that shares more than a lane's width with the others,
    /// and whose reroute then shares less, is given back. Straight wires and
    /// wires with breaks are never given back.
    /// 
    /// Cost rather than count. Walking back over your own lane costs nothing -
    /// it is what the last stretch of a lane is for - and only the run beyond the
    /// nearest is worth leaving it for.
    /// </summary>
    public sealed class WireNetwork : ILaneCost
    {
        /// <summary>
        /// Scales shared length into cost, so a candidate sharing 20 units along a lane is charged
        /// 30; Shared divides the same factor back out to report plain length.
        /// </summary>
        const float Crowding = 1.5f;    // how strongly it is worth avoiding
        /// <summary>
        /// Also the bucket width, so any lane within this distance of a coordinate sits in that
        /// coordinate's bucket or one either side, which is all Extra looks at.
        /// </summary>
        const float Apart = 14f;        // how close counts as the same lane
        /// <summary>
        /// Caps the work per bucket on a crowded lane; a lane past this many is not charged, so
        /// cost is a floor rather than the whole sharing.
        /// </summary>
        const int MostToWeigh = 24;     // lanes a single check is willing to consider

        readonly IReadOnlyList<RectangleF> _obstacles;
        /// <summary>
        /// Keyed by Bucket(At): x for vertical runs, y for horizontal runs.
        /// </summary>
        readonly Dictionary<int, List<Taken>> _vertical = new Dictionary<int, List<Taken>>();
        readonly Dictionary<int, List<Taken>> _horizontal = new Dictionary<int, List<Taken>>();

        // The wire currently being routed, so that what it is told about the
        // lanes it has already taken does not count against itself - walking
        // back over your own lane is not a collision, it is what the last
        // approach to a port is made of.
        int _routing = -1;

        /// <summary>
        /// One straight run claimed by a wire: At is the fixed coordinate, From..To the span along
        /// it with From &lt;= To.
        /// </summary>
        struct Taken
        {
            public int Wire;
            public float At;
            public float From, To;
        }

        public WireNetwork(IReadOnlyList<RectangleF> obstacles)
        {
            // A null obstacle list is treated as no obstacles.
            _obstacles = obstacles ?? new List<RectangleF>();
        }

        // What the second pass did, for the build log. Reconsidered is the
        // number of wires it moved and kept; Unfinished is how many never got a
        // settled route because the budget ran out before it was their turn.
        public int Reconsidered { get; private set; }
        public int Unfinished { get; private set; }

        /// <summary>
        /// Routes a whole set of wires at once, so that none of them is free to
        /// take the lane the others have already counted on.
        /// 
        /// routes comes back in the same order the wires went in: each is the
        /// polyline for that wire. Wires reached after the budget ran out are
        /// routed without regard to the others.
        /// </summary>
        public List<List<PointF>> Route(IReadOnlyList<WireEnds> wires, int millisecondBudget)
        {
            var routes = new List<List<PointF>>(wires.Count);
            var clock = Stopwatch.StartNew();
            // Filled with nulls first so routes can be written by index in any order and still
            // line up with wires.
            for (int i = 0; i < wires.Count; i++) routes.Add(null);

            // Wires already decided - straight ones, and ones handed explicit
            // waypoints - go in first, so that everything routed afterwards
            // pays for what is already there instead of stepping out of its
            // way for it.
            for (int i = 0; i < wires.Count; i++)
            {
                if (wires[i].Straight)
                {
                    routes[i] = WireRouter.Straight(wires[i].From, wires[i].To);
                    Claim(i, routes[i]);
                }
                else if (wires[i].Breaks != null && wires[i].Breaks.Count > 0)
                {
                    routes[i] = WireRouter.Route(wires[i].From, wires[i].To, wires[i].Breaks);
                    Claim(i, routes[i]);
                }
            }

            // Then the rest, longest first. A long wire has the most room to
            // move, and a short one is mostly forced: it has two faces to leave
            // from and either nowhere else to be or only a short way to step
            // round. Letting the long ones choose first gives them the lanes
            // the forced ones cannot avoid.
            var order = new List<int>();
            for (int i = 0; i < wires.Count; i++) order.Add(i);
            // Descending Manhattan span; ties keep no particular order because List.Sort is not
            // stable.
            order.Sort((x, y) => Span(wires[y]).CompareTo(Span(wires[x])));

            foreach (int i in order)
            {
                // Skips wires already placed in the first loop, which are also claimed.
                if (routes[i] != null) continue;
                if (clock.ElapsedMilliseconds > millisecondBudget)
                {
                    // Routed without this network as the cost, and deliberately not claimed, so
                    // later reroutes do not pay for it either.
                    routes[i] = WireAvoidance.Route(wires[i].From, wires[i].To, _obstacles);
                    Unfinished++;
                    continue;
                }
                routes[i] = RouteOne(i, wires[i]);
                Claim(i, routes[i]);
            }

            // Runs on the same clock, so it gets only what is left of the budget and may do
            // nothing.
            RipUp(wires, routes, clock, millisecondBudget);

            return routes;
        }

        /// <summary>
        /// Wires taken in a fixed order have no way to give one back.
        /// 
        /// A wire is picked off only when what it shares with the others comes
        /// to more than a lane's width, most crowded first - and its new road
        /// is kept only if, with the rest in place, it shares less than the old
        /// one did. Two wires with a single crossing between them produce no
        /// false alarm: sharing with yourself is free, and a crossing has no
        /// length along a lane.
        /// </summary>
        void RipUp(
            IReadOnlyList<WireEnds> wires,
            List<List<PointF>> routes,
            Stopwatch clock,
            int millisecondBudget)
        {
            // At most two passes; a pass that keeps no reroute ends it early.
            for (int pass = 0; pass < 2; pass++)
            {
                // Checked per pass and per wire, so the budget can stop the loop halfway through a
                // pass.
                if (clock.ElapsedMilliseconds > millisecondBudget) return;

                // Worked out once per pass; a wire whose sharing changes during the pass is not
                // re-sorted until the next.
                var crowded = Crowded(routes);
                if (crowded.Count == 0) return;

                int changed = 0;
                foreach (int i in crowded)
                {
                    if (clock.ElapsedMilliseconds > millisecondBudget) return;
                    if (wires[i].Straight) continue;

                    // A wire with breaks keeps its path - the waypoints were
                    // handed to it.
                    if (wires[i].Breaks != null && wires[i].Breaks.Count > 0) continue;

                    // Measured before Release, while the wire's own lanes are still claimed;
                    // _routing excludes them, so the figure is the same either way.
                    float worse = Shared(routes, i);

                    Release(i);
                    // With this wire released and every other wire claimed, the reroute pays only
                    // for the others.
                    var retry = RouteOne(i, wires[i]);

                    var keep = routes[i];
                    routes[i] = retry;
                    // Strictly less is required, so a reroute of equal sharing is thrown away and
                    // the old route stays.
                    if (Shared(routes, i) < worse) { changed++; Reconsidered++; }
                    else routes[i] = keep;
                    // Re-claims whichever route is kept, because Release removed the old claims in
                    // every case.
                    Claim(i, routes[i]);
                }

                if (changed == 0) return;
            }
        }

        static float Span(WireEnds wire)
        {
            // Manhattan distance between the ends; e.g. (0,0) to (30,40) is 70.
            return Math.Abs(wire.From.X - wire.To.X) + Math.Abs(wire.From.Y - wire.To.Y);
        }

        List<PointF> RouteOne(int index, WireEnds wire)
        {
            // Makes Extra ignore this wire's own claims while the router asks for costs; finally
            // puts it back even if routing throws.
            _routing = index;
            try
            {
                return WireAvoidance.Route(wire.From, wire.To, _obstacles, this);
            }
            finally
            {
                _routing = -1;
            }
        }

        // ------------------------------------------------------------------
        // ILaneCost
        // ------------------------------------------------------------------

        /// <summary>
        /// How many units of the candidate fall along a lane that is already
        /// taken, at a cost that grows with what it shares.
        /// 
        /// Length, not a count: a lane that has been shared for a hundred units is
        /// worth more to leave than one that meets another wire for ten.
        /// </summary>
        float ILaneCost.Extra(bool vertical, float at, float from, float to)
        {
            var all = vertical ? _vertical : _horizontal;
            float sharing = 0f;

            // Apart equals the bucket width, so three buckets hold every lane closer than Apart;
            // e.g. at 30 is bucket 2, so buckets 1 to 3 (14 to 56) are searched.
            int lo = Bucket(at) - 1;
            int hi = Bucket(at) + 1;

            for (int bucket = lo; bucket <= hi; bucket++)
            {
                List<Taken> taken;
                if (!all.TryGetValue(bucket, out taken)) continue;

                int weighed = 0;
                foreach (Taken t in taken)
                {
                    if (t.Wire == _routing) continue;
                    // Bucket neighbours can still be up to nearly two widths away, so the exact
                    // distance is tested here.
                    if (Math.Abs(t.At - at) >= Apart) continue;

                    // Length the two spans share along the lane; a crossing or end-to-end touch
                    // gives zero or less and is not charged.
                    float overlap = Math.Min(t.To, to) - Math.Max(t.From, from);
                    if (overlap > 0f) sharing += overlap;

                    // Counts only lanes that were charged for, and the limit applies per bucket,
                    // not per call.
                    if (++weighed >= MostToWeigh) break;
                }
            }

            return sharing * Crowding;
        }

        void Claim(int wire, List<PointF> route)
        {
            Walk(route, (vertical, at, from, to) =>
            {
                var all = vertical ? _vertical : _horizontal;
                int b = Bucket(at);
                List<Taken> list;
                // Buckets are created on first use and never taken out, even when Release empties
                // them.
                if (!all.TryGetValue(b, out list)) all[b] = list = new List<Taken>();
                list.Add(new Taken { Wire = wire, At = at, From = from, To = to });
            });
        }

        void Release(int wire)
        {
            // Release scans every bucket in both directions, so its cost grows with everything
            // claimed.
            foreach (var dict in new[] { _vertical, _horizontal })
            {
                foreach (var list in dict.Values)
                    list.RemoveAll(c => c.Wire == wire);
            }
        }

        /// <summary>
        /// How badly the wire's route is shared, in units: what Extra would say
        /// it has to pay for, with it allowed to run along itself.
        /// 
        /// Own lane, length for length. A crossing or two is worth nothing at all.
        /// </summary>
        float Shared(List<List<PointF>> routes, int wire)
        {
            var route = routes[wire];
            if (route == null) return 0f;

            float total = 0f;

            // Excludes the wire's own claims, so a wire doubling back over its own lane scores
            // nothing.
            _routing = wire;
            try
            {
                Walk(route, (vertical, at, from, to) =>
                {
                    total += ((ILaneCost)this).Extra(vertical, at, from, to);
                });
            }
            finally { _routing = -1; }

            // Undoes Crowding so the result is shared length, comparable with Apart in Crowded.
            return total / Crowding;
        }

        List<int> Crowded(List<List<PointF>> routes)
        {
            var all = new List<KeyValuePair<int, float>>();
            for (int wire = 0; wire < routes.Count; wire++)
            {
                float worst = Shared(routes, wire);
                // Only wires sharing more than one lane width in total are considered for
                // rerouting.
                if (worst > Apart) all.Add(new KeyValuePair<int, float>(wire, worst));
            }

            // Most shared first, so the worst wires are rerouted while the budget lasts.
            all.Sort((x, y) => y.Value.CompareTo(x.Value));

            var ordered = new List<int>(all.Count);
            foreach (var pair in all) ordered.Add(pair.Key);
            return ordered;
        }

        static void Walk(List<PointF> route, Action<bool, float, float, float> each)
        {
            if (route == null) return;

            for (int i = 0; i < route.Count - 1; i++)
            {
                var a = route[i];
                var b = route[i + 1];

                // Diagonal runs and zero-length runs fit neither test and are skipped, so they
                // claim nothing and are never charged.
                bool vertical = Math.Abs(a.X - b.X) < 0.01f && Math.Abs(a.Y - b.Y) > 0.01f;
                bool horizontal = Math.Abs(a.Y - b.Y) < 0.01f && Math.Abs(a.X - b.X) > 0.01f;
                if (!vertical && !horizontal) continue;

                if (vertical) each(true, a.X, Math.Min(a.Y, b.Y), Math.Max(a.Y, b.Y));
                else each(false, a.Y, Math.Min(a.X, b.X), Math.Max(a.X, b.X));
            }
        }

        static int Bucket(float at)
        {
            // Floor, not truncation, keeps negative coordinates in their own bucket: -5 goes to -1
            // and 5 to 0.
            return (int)Math.Floor(at / Apart);
        }
    }
}
