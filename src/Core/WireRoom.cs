using System;
using System.Collections.Generic;
using System.Drawing;

namespace Eel.Core
{
    /// <summary>
    /// Makes room between two components for a number of wires to run side by
    /// side, when there is not any.
    /// 
    /// WireSpacing can only move a wire within the gap it already has, and
    /// WireNetwork can only choose where the middle jog of a wire runs. What
    /// neither of them can do is create a gap that is not there.
    /// 
    /// So where two or more wires run down a lane that there is not room for,
    /// everything at or to the right of that lane is moved right, by just
    /// enough to open the gap - never more, and never past a ceiling, so
    /// nothing is ever pushed far just to tidy some wires.
    /// 
    /// Only forward. Moving everything at or left as well would widen the gap
    /// and shift things the wires end against, which is more disruption than
    /// the problem it solves.
    /// </summary>
    public static class WireRoom
    {
        /// <summary>
        /// Also a margin added to the room each run of lanes needs, beyond one MinGap per lane.
        /// </summary>
        const float WorthCounting = 40f;
        const float MostToAdd = 1200f;  // never open more in total than this
        const float WorthMoving = 10f;  // a cut that opens less than this is noise

        public struct Cut
        {
            /// <summary>Everything at or to the right of this is moved.</summary>
            public float X;

            /// <summary>How far right; to the nearest unit, so dimensions stay tidy.</summary>
            public float Amount;
        }

        /// <summary>
        /// Works out, from the vertical runs of a set of settled routes, every
        /// cut that is needed to fit them all apart - going left to right.
        /// 
        /// The boxes are the components' own bounds, which is what the wires
        /// end against. Working out the size and position is done here and
        /// kept apart from the moving, so the plan can be tested on its own.
        /// </summary>
        public static List<Cut> Plan(
            IReadOnlyList<List<PointF>> routes,
            IReadOnlyList<RectangleF> boxes)
        {
            var cuts = new List<Cut>();
            // With no boxes there is nothing to measure a gap against, so no cuts are made.
            if (routes == null || boxes == null || boxes.Count == 0) return cuts;

            var lanes = Travelling(routes);
            if (lanes.Count == 0) return cuts;

            // Sorting by x makes each group of close lanes a contiguous run.
            lanes.Sort((a, b) => a.At.CompareTo(b.At));

            // Walk the lanes in order and pick out the runs of them that sit
            // close together. Each such run is considered once, and the lanes
            // after it are left to start their own.
            float added = 0;
            int i = 0;
            while (i < lanes.Count)
            {
                int first = i, last = i;
                // The group is held within 2 * MinGap of its first lane, so it cannot creep on
                // without limit; with MinGap 14, lanes at 100, 110, 125 and 130 make one group and
                // 140 begins the next.
                while (last + 1 < lanes.Count && lanes[last + 1].At - lanes[first].At < 2 * WireSpacing.MinGap)
                    last++;
                i = last + 1;

                int count = last - first + 1;
                if (count < 2) continue;

                // What the lanes span between them, so that only components
                // across what they pass are considered.
                float span0 = float.MaxValue, span1 = float.MinValue;
                for (int j = first; j <= last; j++)
                {
                    if (lanes[j].From < span0) span0 = lanes[j].From;
                    if (lanes[j].To > span1) span1 = lanes[j].To;
                }

                float cutAt = lanes[first].At;
                float nearest = lanes[last].At;

                // The nearest components either side of the lanes - on the
                // left, the one the lanes leave from, and on the right the one
                // they run towards.
                float leftEdge = float.MinValue, rightEdge = float.MaxValue;

                foreach (var box in boxes)
                {
                    // Boxes that do not cross the lanes' vertical extent are ignored; edge contact
                    // does not count.
                    if (box.Bottom <= span0 || box.Top >= span1) continue;

                    // Nearest right edge at or left of the first lane.
                    if (box.Right <= cutAt && box.Right > leftEdge) leftEdge = box.Right;
                    // Nearest left edge at or right of the last lane.
                    if (box.Left >= nearest && box.Left < rightEdge) rightEdge = box.Left;
                }

                // A group with no component on one side has nothing to widen and is skipped.
                if (leftEdge == float.MinValue || rightEdge == float.MaxValue) continue;

                float gap = rightEdge - leftEdge;

                // How far to move, in units: enough for as many lanes as the
                // gap does not already hold respectably, and nothing more.
                float shortfall = count * WireSpacing.MinGap + WorthCounting - gap;
                if (shortfall < WorthMoving) continue;

                // Trims the last cut so the total never passes MostToAdd.
                if (added + shortfall > MostToAdd) shortfall = MostToAdd - added;
                // Once the ceiling leaves less than WorthMoving, later groups cannot get a cut
                // either, so planning stops.
                if (shortfall < WorthMoving) return cuts;

                // Cut at the right component's edge so that component and everything past it move;
                // the amount is rounded while the running total keeps the unrounded value.
                cuts.Add(new Cut { X = rightEdge, Amount = (float)Math.Round(shortfall) });
                added += shortfall;
            }

            return cuts;
        }

        /// <summary>How far right a line drawn through this X-coordinate is moved.</summary>
        public static float ShiftFor(IReadOnlyList<Cut> cuts, float left)
        {
            float shift = 0;
            if (cuts == null) return shift;

            foreach (var cut in cuts)
                if (left >= cut.X - 0.5f) shift += cut.Amount;
            return shift;
        }

        /// <summary>
        /// Every vertical run of every route that is worth counting as a lane.
        /// A short jog is not asking for anything of the gap - only what is
        /// long and straight counts.
        /// </summary>
        static List<Lane> Travelling(IReadOnlyList<List<PointF>> routes)
        {
            var lanes = new List<Lane>();

            foreach (var route in routes)
            {
                if (route == null) continue;
                for (int i = 0; i < route.Count - 1; i++)
                {
                    var a = route[i];
                    var b = route[i + 1];

                    // A lane is a run that goes up or down.
                    if (Math.Abs(a.X - b.X) > 0.01f) continue;

                    float from = Math.Min(a.Y, b.Y);
                    float to = Math.Max(a.Y, b.Y);
                    // Vertical runs shorter than WorthCounting (40) are jogs, not lanes.
                    if (to - from < WorthCounting) continue;

                    lanes.Add(new Lane { At = a.X, From = from, To = to });
                }
            }

            return lanes;
        }

        struct Lane
        {
            public float At;
            public float From, To;
        }
    }
}
