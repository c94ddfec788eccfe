/*
 * Exercises the wire logic that needs no canvas: routing and simplification, detours around boxes,
 * network routing, lane spreading, room cuts, the text store of per-wire styles, anchor rebasing
 * of breaks, edit handles and type families. Each fact builds its input from plain points and
 * rectangles. It then checks either the exact output or a property that any valid result must
 * keep, such as every leg being horizontal or vertical. The Orthogonal helper is that shared
 * property check, used wherever the exact bends are left to the code under test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Eel.Core;
using Xunit;

namespace Eel.Tests
{
    /// <summary>The routing and storage rules the wire jobs rest on.</summary>
    public class CoreTests
    {
        static PointF P(float x, float y) => new PointF(x, y);

        /// <summary>
        /// Checks that the route starts and ends at the given points and that each consecutive pair
        /// shares an X or a Y within 0.01, so float rounding at a bend does not count as a
        /// diagonal; bend positions themselves are not checked.
        /// </summary>
        static void Orthogonal(IReadOnlyList<PointF> route, PointF from, PointF to)
        {
            Assert.Equal(from, route[0]);
            Assert.Equal(to, route[route.Count - 1]);
            for (int i = 0; i + 1 < route.Count; i++)
                Assert.True(Math.Abs(route[i].X - route[i + 1].X) < 0.01f || Math.Abs(route[i].Y - route[i + 1].Y) < 0.01f,
                    "diagonal leg " + route[i] + " " + route[i + 1]);
        }

        [Fact]
        public void RouterRunsStraightJogsOnceOrTurnsAtEachBreak()
        {
            // A 5-unit rise over 100 across comes back as one straight leg, a 60-unit rise turns
            // at the midpoint X of 50, and an empty break list behaves like null, turning at X 10
            // of a 20-wide span.
            Assert.Equal(new[] { P(0, 0), P(100, 5) }, WireRouter.Route(P(0, 0), P(100, 5), null));
            Assert.Equal(new[] { P(0, 0), P(50, 0), P(50, 60), P(100, 60) }, WireRouter.Route(P(0, 0), P(100, 60), null));
            Assert.Equal(new[] { P(0, 0), P(10, 0), P(10, 8), P(20, 8) }, WireRouter.Route(P(0, 0), P(20, 8), new List<PointF>()));

            // With breaks, the corners are left to the router, so only the ends and orthogonality
            // are checked.
            var route = WireRouter.Route(P(0, 0), P(200, 100), new[] { P(50, 40), P(120, 80) });
            Orthogonal(route, P(0, 0), P(200, 100));
            // Simplify drops the middle point of the collinear run (0,0), (10,0), (20,0), keeping
            // only the ends and the corner.
            Assert.Equal(new[] { P(0, 0), P(20, 0), P(20, 10) }, WireRouter.Simplify(new[] { P(0, 0), P(10, 0), P(20, 0), P(20, 10) }));
        }

        [Fact]
        public void AvoidanceDetoursAroundABoxOnlyWhenOneIsInTheWay()
        {
            // The box spans X 100 to 200 and Y 0 to 100, so the straight line at Y 50 passes
            // through it; the detour must be orthogonal and clear, while the straight line is
            // shown not to be.
            var box = new RectangleF(100, 0, 100, 100);
            var route = WireAvoidance.Route(P(0, 50), P(300, 50), new[] { box });
            Orthogonal(route, P(0, 50), P(300, 50));
            Assert.True(WireAvoidance.IsClear(route, new[] { box }));
            Assert.False(WireAvoidance.IsClear(new[] { P(0, 50), P(300, 50) }, new[] { box }));

            // A box far below the line changes nothing: avoidance returns exactly what the plain
            // router gives.
            var far = new RectangleF(100, 400, 50, 50);
            Assert.Equal(WireRouter.Route(P(0, 50), P(300, 50), null), WireAvoidance.Route(P(0, 50), P(300, 50), new[] { far }));
        }

        [Fact]
        public void NetworkRoutesEveryWireClearAndKeepsStraightOnesStraight()
        {
            // The box covers X 150 to 210 and Y 0 to 200, across the first two wires; the third
            // wire runs below it at Y 300 to 320 and is marked Straight.
            var boxes = new List<RectangleF> { new RectangleF(150, 0, 60, 200) };
            var ends = new List<WireEnds>
            {
                new WireEnds { From = P(0, 60), To = P(400, 60), Breaks = new List<PointF>() },
                new WireEnds { From = P(0, 70), To = P(400, 140), Breaks = new List<PointF>() },
                new WireEnds { From = P(0, 300), To = P(400, 320), Breaks = new List<PointF>(), Straight = true },
            };
            var routes = new WireNetwork(boxes).Route(ends, 200);
            Assert.Equal(3, routes.Count);
            // Only the first two wires are checked for clearance; the Straight one must come back
            // as just its two ends despite its 20-unit rise.
            for (int i = 0; i < 2; i++)
            {
                Orthogonal(routes[i], ends[i].From, ends[i].To);
                Assert.True(WireAvoidance.IsClear(routes[i], boxes));
            }
            Assert.Equal(new[] { P(0, 300), P(400, 320) }, routes[2]);
        }

        [Fact]
        public void SpacingSeparatesSharedLanesThatTheAuditFinds()
        {
            // Both routes drop at X 100, one from Y 0 to 200 and the other from 40 to 160, so they
            // share 120 units of the same vertical lane with no gap between them.
            var routes = new List<List<PointF>>
            {
                new List<PointF> { P(0, 0), P(100, 0), P(100, 200), P(200, 200) },
                new List<PointF> { P(0, 40), P(100, 40), P(100, 160), P(200, 160) },
            };
            var overlap = WireSpacing.Audit(routes).Single();
            Assert.True(overlap.Vertical);
            Assert.Equal(0f, overlap.Apart);
            Assert.Equal(120f, overlap.Length);

            // Moved is read on the type rather than on an instance, so it reflects this call;
            // after spreading, the audit finds no overlap and the outer ends stay where they were.
            WireSpacing.Spread(routes, new List<RectangleF>());
            Assert.True(WireSpacing.Moved > 0);
            Assert.Empty(WireSpacing.Audit(routes));
            Assert.Equal(P(0, 0), routes[0][0]);
            Assert.Equal(P(200, 160), routes[1].Last());

            // Two routes that only share a start point and then fan apart are not reported as an
            // overlap.
            var meeting = new List<List<PointF>>
            {
                new List<PointF> { P(0, 0), P(100, 0) },
                new List<PointF> { P(0, 0), P(100, 4) },
            };
            Assert.Empty(WireSpacing.Audit(meeting));
        }

        [Fact]
        public void RoomCutsACrowdedChannelAndShiftsEverythingPastIt()
        {
            // Six sources stacked at the left, each wired into one of six inputs on the right.
            var boxes = Enumerable.Range(0, 6).Select(i => new RectangleF(21, 1 + i * 100, 75, 20)).ToList();
            // The large box at X 161 holds the six inputs, while the sources end at X 96.
            boxes.Add(new RectangleF(161, 301, 194, 118));
            var routes = new List<List<PointF>>();
            for (int i = 0; i < 6; i++)
            {
                // Sources 1, 3 and 4 turn down at X 107 and sources 0, 2 and 5 at X 150, so three
                // vertical legs crowd each of the two channels left of the box.
                float lane = i % 3 == 1 || i == 3 || i == 4 ? 107 : 150;
                routes.Add(new List<PointF> { P(97, 11 + i * 100), P(lane, 11 + i * 100), P(lane, 310 + i * 20), P(160, 310 + i * 20) });
            }
            // Plan returns exactly one cut, at the box's left edge X 161, widening the channel by
            // at least 10; with no boxes, nothing is cut.
            var cut = WireRoom.Plan(routes, boxes).Single();
            Assert.Equal(161f, cut.X);
            Assert.True(cut.Amount >= 10f);
            Assert.Empty(WireRoom.Plan(routes, new List<RectangleF>()));

            // ShiftFor adds up the cut amounts that apply at an X: 50 gets none, 99.6 already gets
            // the 20 of the cut at 100, and 400 gets both, 50.
            var cuts = new List<WireRoom.Cut> { new WireRoom.Cut { X = 100, Amount = 20 }, new WireRoom.Cut { X = 300, Amount = 30 } };
            Assert.Equal(0f, WireRoom.ShiftFor(cuts, 50));
            Assert.Equal(20f, WireRoom.ShiftFor(cuts, 99.6f));
            Assert.Equal(50f, WireRoom.ShiftFor(cuts, 400));
        }

        static WireKey Key(Guid a, Guid b) => new WireKey(a, b);

        [Fact]
        public void StoreRoundTripsItsTextAndDropsDefaultsAndBadLines()
        {
            // Changed is counted to show that storing a default WireStyle adds neither an entry
            // nor a change event; only the full style does.
            var store = new WireStore();
            int changes = 0;
            store.Changed += () => changes++;
            var full = new WireStyle { Colour = Color.Blue, CornerRadius = 4.5f, Locked = true, LabelAt = 0.25f, Direct = true };
            full.Waypoints.Add(P(1.5f, 2));
            WireAnchors.Fix(full, P(0, 0), P(10, 10));
            var key = Key(Guid.NewGuid(), Guid.NewGuid());
            store.Set(key, full);
            store.Set(Key(Guid.NewGuid(), Guid.NewGuid()), new WireStyle());
            Assert.Equal(1, store.Count);
            Assert.Equal(1, changes);

            string text = store.Serialise();
            // Parse skips a line with the wrong field count and a line with an unreadable field,
            // so serialising again gives the same text.
            var back = WireStore.Parse(text + "\r\nnot|a|line\r\n" + Guid.NewGuid().ToString("N") + "|zz|-|-|-");
            Assert.Equal(text, back.Serialise());
            var style = back.Get(key);
            Assert.Equal(Color.Blue.ToArgb(), style.Colour.Value.ToArgb());
            Assert.Equal(new[] { P(1.5f, 2) }, style.Waypoints);
            Assert.Equal(P(10, 10), style.TargetAnchor);
            Assert.True(style.Locked && style.Direct);
            // Text whose first line is not the store's header gives an empty store, even when a
            // valid entry line follows.
            Assert.Equal(0, WireStore.Parse("something else\n" + text.Split('\n')[1]).Count);

            // Restore replaces the contents, so restoring an empty store's text clears the store.
            back.Restore(new WireStore().Serialise());
            Assert.Equal(0, back.Count);
        }

        [Fact]
        public void StorePrunesDeadEndsAndRemapsLiveOnes()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid(), a2 = Guid.NewGuid(), b2 = Guid.NewGuid();
            var store = new WireStore();
            store.Set(Key(a, b), new WireStyle { Colour = Color.Red });
            store.Set(Key(a, c), new WireStyle { Colour = Color.Green });
            // Prune with null removes nothing.
            Assert.Equal(0, store.Prune(null));

            // Only the a-b entry has both ends mapped, so one copy is made under a2-b2; a-b and
            // a-c stay, giving three entries, and the copy is a separate object.
            Assert.Equal(1, store.RemapFrom(store.Entries.ToList(), new Dictionary<Guid, Guid> { [a] = a2, [b] = b2 }));
            Assert.Equal(Color.Red.ToArgb(), store.Get(Key(a2, b2)).Colour.Value.ToArgb());
            Assert.NotSame(store.Get(Key(a, b)), store.Get(Key(a2, b2)));
            Assert.Equal(3, store.Count);

            // Keeping a2, b2 and a removes a-b and a-c, because their other ends b and c are not
            // in the set.
            Assert.Equal(2, store.Prune(new HashSet<Guid> { a2, b2, a }));
            Assert.Equal(new[] { Key(a2, b2) }, store.Entries.Select(e => e.Key));
        }

        [Fact]
        public void AnchorsCarryBreaksAlongWithMovedEnds()
        {
            var points = new[] { P(10, 0), P(20, 0) };
            // The source end moves from 0 to 10 while the target stays at 30. Each break shifts by
            // 10 times its remaining fraction: X 10 is a third along and shifts by 20/3, and X 20
            // is two thirds along and shifts by 10/3.
            var moved = WireAnchors.Resolve(points, P(0, 0), P(30, 0), P(10, 0), P(30, 0));
            Assert.Equal(10f + 10f * 2 / 3, moved[0].X, 3);
            Assert.Equal(20f + 10f / 3, moved[1].X, 3);
            // With no source anchor, the points come back unchanged.
            Assert.Equal(points, WireAnchors.Resolve(points, null, P(30, 0), P(10, 0), P(30, 0)));

            var style = new WireStyle();
            style.Waypoints.AddRange(points);
            // Fix records the current ends, and Rebase applies the same shift in place, after
            // which resolving against the new ends changes nothing.
            WireAnchors.Fix(style, P(0, 0), P(30, 0));
            WireAnchors.Rebase(style, P(10, 0), P(30, 0));
            Assert.Equal(moved, style.Waypoints);
            Assert.Equal(moved, WireAnchors.Resolve(style.Waypoints, style.SourceAnchor, style.TargetAnchor, P(10, 0), P(30, 0)));
            // Forget keeps the anchors while breaks remain and clears them once the break list is
            // empty.
            WireAnchors.Forget(style);
            Assert.NotNull(style.SourceAnchor);
            style.Waypoints.Clear();
            WireAnchors.Forget(style);
            Assert.Null(style.SourceAnchor);
        }

        [Fact]
        public void HandlesMoveBreaksBeforeAddingThemAndMeasureAlongTheRoute()
        {
            var route = new[] { P(0, 0), P(100, 0), P(100, 100) };
            // The break at (100,8) gives a Move handle, and each of the two legs gets an Insert
            // handle, the first at its midpoint (50,0).
            var handles = WireHandles.Build(route, new[] { P(100, 8) });
            Assert.Equal(new[] { WireHandleKind.Move, WireHandleKind.Insert, WireHandleKind.Insert }, handles.Select(h => h.Kind).ToArray());
            Assert.Equal(P(50, 0), handles[1].Position);

            // With radius 7, (100,3) is 5 from the break and (52,2) is within 3 of the first
            // midpoint, while (20,40) is near no handle.
            Assert.True(WireHandles.TryHit(handles, P(100, 3), 7, out var hit));
            Assert.Equal(WireHandleKind.Move, hit.Kind);
            Assert.True(WireHandles.TryHit(handles, P(52, 2), 7, out hit));
            Assert.Equal(0, hit.Index);
            Assert.False(WireHandles.TryHit(handles, P(20, 40), 7, out _));

            // The route is 200 long, so halfway is the corner (100,0); (50,30) projects to X 50, a
            // quarter along and 30 away.
            Assert.Equal(P(100, 0), WireHandles.PointAlong(route, 0.5f));
            Assert.Equal(0.25f, WireHandles.FractionAlong(route, P(50, 30)), 3);
            Assert.Equal(30f, WireHandles.DistanceToRoute(P(50, 30), route), 3);
            // A new break at Y 50 falls between the existing breaks at Y 8 and Y 90, so it goes in
            // at index 1.
            Assert.Equal(1, WireHandles.InsertIndex(route, new[] { P(100, 8), P(100, 90) }, P(100, 50)));
        }

        [Fact]
        public void TypesSortIntoFamiliesByNameThenByFragment()
        {
            // Names match regardless of case and surrounding spaces, and also by a word inside
            // them; null and unmatched names fall to Unknown, which Ordered leaves out.
            Assert.Equal(WireFamily.Value, WireTypes.FamilyOf("Number"));
            Assert.Equal(WireFamily.Text, WireTypes.FamilyOf(" text "));
            Assert.Equal(WireFamily.Annotation, WireTypes.FamilyOf("Linear Dimension"));
            Assert.Equal(WireFamily.Curve, WireTypes.FamilyOf("Nurbs curve"));
            Assert.Equal(WireFamily.Unknown, WireTypes.FamilyOf("Generic Data"));
            Assert.Equal(WireFamily.Unknown, WireTypes.FamilyOf(null));
            Assert.Equal("Numbers", WireTypes.NameOf(WireFamily.Value));
            Assert.Equal("Other", WireTypes.NameOf(WireFamily.Unknown));
            Assert.DoesNotContain(WireFamily.Unknown, WireTypes.Ordered);
        }
    }
}
