using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Eel.Gh
{
    /// <summary>
    /// The colours and shapes every Eel face is drawn with, so the components, the legend and
    /// the icons read as one set.
    /// </summary>
    internal static class EelTheme
    {
        /// <summary>Dark strokes on icons and labels.</summary>
        public static readonly Color Ink = Color.FromArgb(38, 46, 43);

        /// <summary>The Eel green: live buttons, icon highlights, a switch that is on.</summary>
        public static readonly Color Accent = Color.FromArgb(0, 168, 132);

        /// <summary>The body of a capsule, its outline and the text on it.</summary>
        public static readonly Color CapsuleFill = Color.FromArgb(196, 214, 206);
        public static readonly Color CapsuleEdge = Color.FromArgb(58, 92, 80);
        public static readonly Color CapsuleText = Color.FromArgb(28, 36, 33);

        /// <summary>The fill of a locked component.</summary>
        public static readonly Color HiddenFill = Color.FromArgb(168, 172, 170);

        /// <summary>A pressed-in well, such as a button that is off or a switch's track.</summary>
        public static readonly Color Recess = Color.FromArgb(70, 84, 79);
        public static readonly Color RecessEdge = Color.FromArgb(40, 50, 46);

        /// <summary>The colour a of the way towards b by t: 0 gives a, 1 gives b.</summary>
        public static Color Blend(Color a, Color b, float t)
        {
            t = Math.Max(0f, Math.Min(1f, t));
            return Color.FromArgb(
                (int)Math.Round(a.A + (b.A - a.A) * t),
                (int)Math.Round(a.R + (b.R - a.R) * t),
                (int)Math.Round(a.G + (b.G - a.G) * t),
                (int)Math.Round(a.B + (b.B - a.B) * t));
        }

        /// <summary>A closed rectangle with every corner rounded by the radius.</summary>
        public static GraphicsPath Rounded(RectangleF box, float radius)
        {
            return RoundedPolygon(new[]
            {
                new PointF(box.Left, box.Top), new PointF(box.Right, box.Top),
                new PointF(box.Right, box.Bottom), new PointF(box.Left, box.Bottom),
            }, radius);
        }

        /// <summary>A closed polygon with every corner rounded by the radius.</summary>
        public static GraphicsPath RoundedPolygon(IReadOnlyList<PointF> points, float radius)
        {
            return RoundedPath(points, radius, true);
        }

        /// <summary>
        /// A polyline through the points whose corners are rounded by the radius, each corner
        /// cut back no further than half of either side it joins.
        /// </summary>
        public static GraphicsPath RoundedPath(IReadOnlyList<PointF> points, float radius, bool closed)
        {
            var path = new GraphicsPath();
            int n = points.Count;
            if (n < 2) return path;

            PointF? last = null;
            for (int i = 0; i < n; i++)
            {
                PointF corner = points[i];
                bool end = !closed && (i == 0 || i == n - 1);
                if (end || radius <= 0f)
                {
                    if (last.HasValue) path.AddLine(last.Value, corner);
                    last = corner;
                    continue;
                }

                PointF before = points[(i + n - 1) % n], after = points[(i + 1) % n];
                float cut = Math.Min(radius, Math.Min(Length(before, corner), Length(corner, after)) * 0.5f);
                PointF a = Toward(corner, before, cut), b = Toward(corner, after, cut);
                if (last.HasValue) path.AddLine(last.Value, a);
                // A quadratic curve through the corner, written as the equivalent cubic.
                path.AddBezier(a, Lerp(a, corner, 2f / 3f), Lerp(b, corner, 2f / 3f), b);
                last = b;
            }

            if (closed) path.CloseFigure();
            return path;
        }

        /// <summary>
        /// A toggle in the box: a rounded track that turns from the recess to the accent as
        /// <paramref name="on"/> goes from 0 to 1, and a knob that travels with it.
        /// </summary>
        public static void DrawSwitch(Graphics graphics, RectangleF box, float on, float opacity)
        {
            on = Math.Max(0f, Math.Min(1f, on));
            int alpha = (int)(255 * Math.Max(0f, Math.Min(1f, opacity)));

            using (var track = Rounded(box, box.Height * 0.5f))
            using (var fill = new SolidBrush(Color.FromArgb(alpha, Blend(Recess, Accent, on))))
            using (var edge = new Pen(Color.FromArgb(alpha, RecessEdge), 1.1f))
            {
                graphics.FillPath(fill, track);
                graphics.DrawPath(edge, track);
            }

            float size = box.Height - 4f;
            float x = box.Left + 2f + (box.Width - 4f - size) * on;
            using (var knob = new SolidBrush(Color.FromArgb(alpha, Color.White)))
                graphics.FillEllipse(knob, x, box.Top + 2f, size, size);
        }

        private static float Length(PointF a, PointF b)
            => (float)Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));

        private static PointF Toward(PointF from, PointF to, float distance)
        {
            float length = Length(from, to);
            return length <= 0f ? from : Lerp(from, to, distance / length);
        }

        private static PointF Lerp(PointF a, PointF b, float t)
            => new PointF(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
    }
}
