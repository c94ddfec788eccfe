/*
 * Finds an axis-aligned path between two points that steers around rectangular obstacles, and
 * returns the plain WireRouter route when no avoidance is needed or the search yields nothing.
 * Route narrows the obstacles to those near the endpoints. Search lays lanes just outside each
 * obstacle and runs A* over grid nodes paired with their entry heading, so that turns, vertical
 * runs far from the midline and optional lane crowding all cost extra. It then rejects results
 * that detour too far. IsClear and the crossing tests block obstacle interiors but let lines run
 * along edges.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Eel.Core
{
    public static class WireAvoidance
    {
        /// <summary>
        /// Margin is the clearance between an obstacle and its lanes, Stub is the straight run out
        /// of the source and into the target, and TurnCost is charged for each bend.
        /// </summary>
        const float Margin = 9f;
        const float Stub = 10f;
        const float TurnCost = 30f;
        const float Reach = 140f;
        const float MidPull = 0.3f;
        const float MaxDetour = 300f;
        const int MaxObstacles = 32;
        const int MaxNodes = 8192;
        const int Right = 0, Left = 1, Up = 2, Down = 3;

        public static List<PointF> Route(PointF source, PointF target, IReadOnlyList<RectangleF> obstacles)
        {
            return Route(source, target, obstacles, null);
        }

        public static List<PointF> Route(PointF source, PointF target, IReadOnlyList<RectangleF> obstacles, ILaneCost crowd)
        {
            var flat = WireRouter.Route(source, target, null);
            if (obstacles == null || obstacles.Count == 0)
                return (crowd == null ? flat : Search(source, target, new List<RectangleF>(), crowd)) ?? flat;

            var near = Nearby(source, target, obstacles);
            if (near.Count == 0 && crowd == null) return flat;
            // Without a lane cost, a plain route that already misses every nearby obstacle is kept
            // as it is.
            if (crowd == null && IsClear(flat, near)) return flat;
            return Search(source, target, near, crowd) ?? flat;
        }

        static List<RectangleF> Nearby(PointF a, PointF b, IReadOnlyList<RectangleF> obstacles)
        {
            // Only obstacles within Reach of the endpoints' bounding box count; for endpoints
            // (0,0) and (100,50) that region spans -140..240 by -140..190.
            var reach = RectangleF.FromLTRB(
                Math.Min(a.X, b.X) - Reach, Math.Min(a.Y, b.Y) - Reach,
                Math.Max(a.X, b.X) + Reach, Math.Max(a.Y, b.Y) + Reach);
            var near = new List<RectangleF>();
            foreach (var box in obstacles)
            {
                // Boxes that contain an endpoint, with 4 units of slack, are dropped, since the
                // wire must start or end inside them and could never clear them.
                if (box.IntersectsWith(reach) && !Holds(box, a) && !Holds(box, b))
                    near.Add(box);
            }
            // Past MaxObstacles only the boxes nearest the endpoints' midpoint are kept, which
            // bounds the lane count and so the grid size.
            if (near.Count > MaxObstacles)
            {
                var middle = new PointF((a.X + b.X) * 0.5f, (a.Y + b.Y) * 0.5f);
                near.Sort((x, y) => Gap(x, middle).CompareTo(Gap(y, middle)));
                near.RemoveRange(MaxObstacles, near.Count - MaxObstacles);
            }
            return near;
        }

        static bool Holds(RectangleF box, PointF p)
        {
            box.Inflate(4f, 4f);
            return box.Contains(p);
        }

        /// <summary>
        /// Gives the squared distance from the point to the box, which is zero inside; squaring
        /// keeps the sort order without a square root.
        /// </summary>
        static float Gap(RectangleF box, PointF p)
        {
            float dx = Math.Max(0f, Math.Max(box.Left - p.X, p.X - box.Right));
            float dy = Math.Max(0f, Math.Max(box.Top - p.Y, p.Y - box.Bottom));
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Each A* state is a grid node plus the heading it was entered with, packed as node * 4 +
        /// heading. The method returns null when the grid is too big, no path exists or the path
        /// detours too far.
        /// </summary>
        static List<PointF> Search(PointF a, PointF b, List<RectangleF> boxes, ILaneCost crowd)
        {
            // The search starts Stub to the right of the source and ends Stub to the left of the
            // target, snapped to half units so they match lane values exactly.
            var start = new PointF(Snap(a.X + Stub), Snap(a.Y));
            var end = new PointF(Snap(b.X - Stub), Snap(b.Y));
            var xs = Lanes(start.X, end.X, boxes, vertical: true);
            var ys = Lanes(start.Y, end.Y, boxes, vertical: false);
            if (xs.Count * ys.Count > MaxNodes) return null;

            int wide = ys.Count;
            int fromX = xs.IndexOf(start.X), fromY = ys.IndexOf(start.Y);
            int toX = xs.IndexOf(end.X), toY = ys.IndexOf(end.Y);
            if (fromX < 0 || fromY < 0 || toX < 0 || toY < 0) return null;

            int startNode = fromX * wide + fromY;
            int endNode = toX * wide + toY;
            float middle = (a.X + b.X) * 0.5f;

            bool[] openH = Open(xs, ys, boxes, horizontal: true);
            bool[] openV = Open(xs, ys, boxes, horizontal: false);

            // There are four heading states per node, plus one extra index past the end that
            // stands for having reached the target.
            int nodes = xs.Count * wide * 4;
            int goal = nodes;
            var cost = new float[nodes + 1];
            var previous = new int[nodes + 1];
            for (int i = 0; i <= nodes; i++) { cost[i] = float.MaxValue; previous[i] = -1; }

            var heap = new Heap();
            // The seed is entered heading Right, which forbids a first move Left back into the
            // source.
            int seed = startNode * 4;
            cost[seed] = 0f;
            heap.Push(seed, Estimate(xs, ys, wide, startNode, end));

            int found = -1;
            while (heap.Count > 0)
            {
                int state = heap.Pop();
                // Popping the goal ends the search; its predecessor is the last grid state of the
                // path, and reconstruction starts from it.
                if (state == goal) { found = previous[goal]; break; }

                int node = state >> 2;
                int heading = state & 3;

                // At the end node the wire may arrive in any heading but Left. It then pays Stub
                // for the final run right to the target, plus a turn unless it already heads
                // Right.
                if (node == endNode && heading != Left)
                {
                    float arrived = cost[state] + Stub + (heading == Right ? 0f : TurnCost);
                    if (arrived < cost[goal])
                    {
                        cost[goal] = arrived;
                        previous[goal] = state;
                        heap.Push(goal, arrived);
                    }
                }

                int ix = node / wide, iy = node % wide;
                for (int move = 0; move < 4; move++)
                {
                    if (move == Opposite(heading)) continue;
                    int nx = ix, ny = iy;
                    switch (move)
                    {
                        case Right: nx++; break;
                        case Left: nx--; break;
                        case Up: ny--; break;
                        default: ny++; break;
                    }
                    if (nx < 0 || nx >= xs.Count || ny < 0 || ny >= wide) continue;

                    float extra, bend = 0f, crowded = 0f;
                    if (move == Right || move == Left)
                    {
                        // Edge openness is stored at the lower-indexed end, so a move Left from
                        // column 3 checks the entry for column 2.
                        if (!openH[Math.Min(ix, nx) * wide + iy]) continue;
                        extra = Math.Abs(xs[nx] - xs[ix]);
                        if (crowd != null) crowded = crowd.Extra(false, ys[iy], Math.Min(xs[ix], xs[nx]), Math.Max(xs[ix], xs[nx]));
                    }
                    else
                    {
                        if (!openV[ix * wide + Math.Min(iy, ny)]) continue;
                        extra = Math.Abs(ys[ny] - ys[iy]);
                        // Vertical runs far from the midline cost more in proportion to their
                        // length: a 100-unit run 50 units off centre adds 0.3 * 50 * 1 = 15.
                        bend = MidPull * Math.Abs(xs[ix] - middle) * (extra / 100f);
                        if (crowd != null) crowded = crowd.Extra(true, xs[ix], Math.Min(ys[iy], ys[ny]), Math.Max(ys[iy], ys[ny]));
                    }

                    int reached = (nx * wide + ny) * 4 + move;
                    float next = cost[state] + extra + bend + crowded + (move == heading ? 0f : TurnCost);
                    // A state is queued again only when a strictly cheaper cost reaches it; its
                    // older heap entries are not removed.
                    if (next >= cost[reached]) continue;
                    cost[reached] = next;
                    previous[reached] = state;
                    heap.Push(reached, next + Estimate(xs, ys, wide, nx * wide + ny, end));
                }
            }

            if (found < 0) return null;

            var route = new List<PointF>();
            // Following previous back to the seed, whose previous is -1, yields the path from end
            // to start; it is then reversed and the real endpoints are added around the stubbed
            // ones.
            for (int state = found; state >= 0; state = previous[state])
                route.Add(new PointF(xs[(state >> 2) / wide], ys[(state >> 2) % wide]));
            route.Reverse();
            route.Insert(0, a);
            route.Add(b);
            route = WireRouter.Simplify(route);

            // Paths whose Manhattan length exceeds the straight Manhattan distance plus the limit
            // are rejected; for endpoints 100 apart and no lane cost, that means anything over
            // 400.
            float straight = Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);
            float limit = crowd == null ? MaxDetour : 600f;
            return Walk(route) > straight + limit ? null : route;
        }

        /// <summary>
        /// Builds the lane coordinates along one axis: the search start and end, plus a line Margin
        /// outside each side of every box, snapped, deduplicated and sorted.
        /// </summary>
        static List<float> Lanes(float from, float to, List<RectangleF> boxes, bool vertical)
        {
            var set = new HashSet<float> { from, to };
            foreach (var box in boxes)
            {
                set.Add(Snap(vertical ? box.Left - Margin : box.Top - Margin));
                set.Add(Snap(vertical ? box.Right + Margin : box.Bottom + Margin));
            }
            var lanes = new List<float>(set);
            lanes.Sort();
            return lanes;
        }

        /// <summary>
        /// Marks, for each grid node, whether the edge to the next lane along the chosen axis
        /// misses every box interior; the last column or row has no such edge and stays false.
        /// </summary>
        static bool[] Open(List<float> xs, List<float> ys, List<RectangleF> boxes, bool horizontal)
        {
            int wide = ys.Count;
            var open = new bool[xs.Count * wide];
            for (int ix = 0; ix < xs.Count; ix++)
            for (int iy = 0; iy < wide; iy++)
            {
                if (horizontal ? ix == xs.Count - 1 : iy == wide - 1) continue;
                open[ix * wide + iy] = horizontal
                    ? !AnyCrossHorizontal(ys[iy], xs[ix], xs[ix + 1], boxes)
                    : !AnyCrossVertical(xs[ix], ys[iy], ys[iy + 1], boxes);
            }
            return open;
        }

        static float Estimate(List<float> xs, List<float> ys, int wide, int node, PointF end)
        {
            return Math.Abs(xs[node / wide] - end.X) + Math.Abs(ys[node % wide] - end.Y);
        }

        static int Opposite(int heading)
        {
            switch (heading)
            {
                case Right: return Left;
                case Left: return Right;
                case Up: return Down;
                default: return Up;
            }
        }

        /// <summary>
        /// Rounds to the nearest half unit, so 10.3 becomes 10.5, and lane values computed
        /// separately compare equal.
        /// </summary>
        static float Snap(float value) => (float)(Math.Round(value * 2d) / 2d);

        static float Walk(List<PointF> route)
        {
            float total = 0;
            for (int i = 0; i < route.Count - 1; i++)
                total += Math.Abs(route[i + 1].X - route[i].X) + Math.Abs(route[i + 1].Y - route[i].Y);
            return total;
        }

        /// <summary>
        /// A segment is treated as horizontal or vertical when its ends agree within 0.01 on that
        /// axis. An empty route or obstacle list counts as clear.
        /// </summary>
        public static bool IsClear(IReadOnlyList<PointF> route, IReadOnlyList<RectangleF> obstacles)
        {
            if (route == null || route.Count < 2) return true;
            if (obstacles == null || obstacles.Count == 0) return true;

            for (int i = 0; i < route.Count - 1; i++)
            {
                var a = route[i];
                var b = route[i + 1];

                if (Level(a.Y, b.Y))
                {
                    if (AnyCrossHorizontal(a.Y, a.X, b.X, obstacles)) return false;
                }
                else if (Level(a.X, b.X))
                {
                    if (AnyCrossVertical(a.X, a.Y, b.Y, obstacles)) return false;
                }
                else
                {
                    // A slanted segment is approximated by a horizontal line at its mid height
                    // across its X span and a vertical line at its mid X across its Y span.
                    if (AnyCrossHorizontal((a.Y + b.Y) * 0.5f, a.X, b.X, obstacles)) return false;
                    if (AnyCrossVertical((a.X + b.X) * 0.5f, a.Y, b.Y, obstacles)) return false;
                }
            }
            return true;
        }

        static bool AnyCrossHorizontal(float y, float xa, float xb, IReadOnlyList<RectangleF> boxes)
        {
            float x1 = Math.Min(xa, xb), x2 = Math.Max(xa, xb);
            for (int i = 0; i < boxes.Count; i++)
            {
                if (CrossesHorizontal(y, x1, x2, boxes[i])) return true;
            }
            return false;
        }

        static bool AnyCrossVertical(float x, float ya, float yb, IReadOnlyList<RectangleF> boxes)
        {
            float y1 = Math.Min(ya, yb), y2 = Math.Max(ya, yb);
            for (int i = 0; i < boxes.Count; i++)
            {
                if (CrossesVertical(x, y1, y2, boxes[i])) return true;
            }
            return false;
        }

        /// <summary>
        /// Strict comparisons mean that a line lying on a box edge, or ending exactly at one, does
        /// not count as crossing.
        /// </summary>
        static bool CrossesHorizontal(float y, float x1, float x2, RectangleF box)
        {
            return y > box.Top && y < box.Bottom && x2 > box.Left && x1 < box.Right;
        }

        static bool CrossesVertical(float x, float y1, float y2, RectangleF box)
        {
            return x > box.Left && x < box.Right && y2 > box.Top && y1 < box.Bottom;
        }

        static bool Level(float a, float b) => Math.Abs(a - b) < 0.01f;

        /// <summary>
        /// A binary min-heap of integer items keyed by float priority, held in parallel arrays that
        /// double in size when full.
        /// </summary>
        sealed class Heap
        {
            int[] _item = new int[128];
            float[] _key = new float[128];
            public int Count { get; private set; }

            public void Push(int item, float key)
            {
                if (Count == _item.Length)
                {
                    Array.Resize(ref _item, Count * 2);
                    Array.Resize(ref _key, Count * 2);
                }
                int i = Count++;
                _item[i] = item;
                _key[i] = key;
                while (i > 0)
                {
                    int parent = (i - 1) / 2;
                    if (_key[parent] <= _key[i]) break;
                    Swap(parent, i);
                    i = parent;
                }
            }

            public int Pop()
            {
                // Callers check Count first. The root is taken and the last item moved into its
                // place before sifting down.
                int result = _item[0];
                Count--;
                _item[0] = _item[Count];
                _key[0] = _key[Count];
                int i = 0;
                while (true)
                {
                    int left = i * 2 + 1, right = left + 1, smallest = i;
                    if (left < Count && _key[left] < _key[smallest]) smallest = left;
                    if (right < Count && _key[right] < _key[smallest]) smallest = right;
                    if (smallest == i) break;
                    Swap(smallest, i);
                    i = smallest;
                }
                return result;
            }

            void Swap(int a, int b)
            {
                int item = _item[a]; _item[a] = _item[b]; _item[b] = item;
                float key = _key[a]; _key[a] = _key[b]; _key[b] = key;
            }
        }
    }
}
