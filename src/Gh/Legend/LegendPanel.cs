/*
 * Paints a "Wire colours" key in the top-right corner of the Grasshopper canvas and supplies the
 * shared capsule drawing used for component bodies. DrawOverlay exits early unless the canvas has
 * valid graphics, the licence allows it, and the document holds a legend whose ShowLegend is on.
 * It then asks KeyRows for the colour and label pairs and hands them to Paint. Paint runs with the
 * canvas transform cleared and works in screen pixels. The caller's graphics state is restored
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Eel.Core;
using Eel.Gh.Licensing;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Eel.Gh.Legend
{
    /// <summary>
    /// The key, drawn over the canvas rather than placed on it.
    ///
    /// Drawn with the canvas transform reset, so it stays in the corner however far
    /// the canvas is panned or zoomed. Nothing in the document is touched.
    /// </summary>
    static class LegendPanel
    {
        /// <summary>
        /// Layout sizes in screen pixels, since Paint draws with the canvas transform reset.
        /// </summary>
        const float Margin = 16;
        const float Pad = 10;
        const float Row = 20;
        const float Swatch = 12;
        const float Gap = 8;

        /// <summary>
        /// A rounded capsule filling the given bounds, edged by the owner's state:
        /// amber for a warning, red for an error, pale when selected.
        /// </summary>
        public static void DrawCapsule(Graphics graphics, RectangleF bounds, bool selected, IGH_Component owner)
        {
            // Shrinking by 0.9, half the default 1.8 edge width, keeps that stroke inside the
            // given bounds.
            var r = bounds;
            r.Inflate(-0.9f, -0.9f);
            // Bounds narrower or shorter than 1.8 leave nothing to draw.
            if (r.Width <= 0 || r.Height <= 0) return;

            // A locked owner is filled with the hidden colour. A null owner takes the ordinary
            // fill and, since the switch below matches no case on null, the default edge.
            var fill = owner != null && owner.Locked ? EelTheme.HiddenFill : EelTheme.CapsuleFill;
            Color edge = EelTheme.CapsuleEdge;
            float edgeWidth = 1.8f;
            switch (owner?.RuntimeMessageLevel)
            {
                case GH_RuntimeMessageLevel.Warning: edge = Color.FromArgb(255, 235, 160, 50); break;
                case GH_RuntimeMessageLevel.Error: edge = Color.FromArgb(255, 210, 60, 45); break;
            }
            // Selection is applied after the message level, so a selected capsule shows the pale
            // edge even when it has a warning or error.
            if (selected) { edge = Color.FromArgb(255, 240, 255, 248); edgeWidth = 2.4f; }

            // The gradient rectangle reaches one unit past the path above and below, so both
            // gradient ends fall outside the filled shape.
            using (var path = EelTheme.Rounded(r, 6))
            {
                // Lit from above: lighter at the top, the plain fill at the bottom.
                using (var brush = new LinearGradientBrush(new RectangleF(r.X, r.Y - 1, r.Width, r.Height + 2),
                    EelTheme.Blend(fill, Color.White, 0.28f), fill, LinearGradientMode.Vertical))
                    graphics.FillPath(brush, path);

                using (var pen = new Pen(edge, edgeWidth) { LineJoin = LineJoin.Round })
                    graphics.DrawPath(pen, path);
            }
        }

        public static void DrawOverlay(GH_Canvas canvas)
        {
            if (canvas == null || !canvas.ValidGraphics) return;
            if (!Licence.Allows) return;

            try
            {
                GH_Document document = canvas.Document;
                var legend = LegendComponent.In(document);
                if (legend == null || !legend.ShowLegend) return;

                var rows = KeyRows(document, legend);
                if (rows.Count == 0) return;

                Graphics graphics = canvas.Graphics;
                SmoothingMode smoothing = graphics.SmoothingMode;
                // The state is saved before ResetTransform so that Restore brings back the canvas
                // pan and zoom for whatever draws next.
                GraphicsState state = graphics.Save();
                graphics.ResetTransform();
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                try
                {
                    Paint(graphics, canvas, rows);
                }
                finally
                {
                    graphics.Restore(state);
                    graphics.SmoothingMode = smoothing;
                }
            }
            catch
            {
                // The canvas is redrawn constantly; a draw that throws would be thrown on
                // every frame until something changed, and a key is never worth that.
            }
        }

        static List<KeyValuePair<Color, string>> KeyRows(GH_Document document, LegendComponent legend)
        {
            var rows = new List<KeyValuePair<Color, string>>();

            // Rows for colours in use come first. An empty meaning is shown as "unnamed", which
            // Paint later fades.
            foreach (Color colour in LegendComponent.ColoursInUse(document))
            {
                string meaning = legend.MeaningFor(colour);
                rows.Add(new KeyValuePair<Color, string>(colour, string.IsNullOrEmpty(meaning) ? "unnamed" : meaning));
            }
            // Family rows are added only while automatic colouring is on.
            if (!legend.AutoColour) return rows;

            foreach (WireFamily family in LegendComponent.FamiliesInUse(document))
            {
                // A family with no colour assigned gets no row.
                Color? colour = legend.ColourFor(family);
                if (colour.HasValue)
                    rows.Add(new KeyValuePair<Color, string>(colour.Value, WireTypes.NameOf(family)));
            }
            return rows;
        }

        static void Paint(Graphics graphics, GH_Canvas canvas, IReadOnlyList<KeyValuePair<Color, string>> rows)
        {
            Font text = GH_FontServer.Standard;
            Font heading = GH_FontServer.StandardBold;

            // The width is the widest of the heading and each row's swatch plus gap plus text. For
            // a widest row text of 80, this gives 12 + 8 + 80 = 100.
            int width = TextRenderer.MeasureText("Wire colours", heading).Width;
            foreach (var row in rows)
                width = Math.Max(width, (int)(Swatch + Gap) + TextRenderer.MeasureText(row.Value, text).Width);

            // For a width of 100 the box is 10 + 10 + 100 + 6 = 126 wide. For 3 rows it is 10 + 20
            // + 60 + 10 = 100 high: padding, the heading row, one row each, then padding.
            float boxWidth = Pad + Pad + width + 6;
            float boxHeight = Pad + Row + rows.Count * Row + Pad;
            // The box is anchored Margin from the right and top edges of the canvas control,
            // whatever its size.
            var box = new RectangleF(canvas.Width - boxWidth - Margin, Margin, boxWidth, boxHeight);

            // A drop shadow so it lifts off whatever is behind it, then the panel itself.
            using (var shadow = new SolidBrush(Color.FromArgb(40, 0, 0, 0)))
            using (var path = EelTheme.Rounded(
                new RectangleF(box.X + 2, box.Y + 3, box.Width, box.Height), 6))
                graphics.FillPath(shadow, path);

            using (var path = EelTheme.Rounded(box, 6))
            {
                using (var fill = new LinearGradientBrush(new RectangleF(box.X, box.Y - 1, box.Width, box.Height + 2),
                    EelTheme.Blend(EelTheme.CapsuleFill, Color.White, 0.34f), EelTheme.CapsuleFill, LinearGradientMode.Vertical))
                    graphics.FillPath(fill, path);

                using (var pen = new Pen(EelTheme.CapsuleEdge, 1.6f) { LineJoin = LineJoin.Round })
                    graphics.DrawPath(pen, path);
            }

            using (var ink = new SolidBrush(EelTheme.CapsuleText))
            using (var quiet = new SolidBrush(Color.FromArgb(150, EelTheme.CapsuleText)))
            using (var format = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center, FormatFlags = StringFormatFlags.NoWrap })
            {
                float y = box.Top + Pad;
                graphics.DrawString("Wire colours", heading, ink, new RectangleF(box.Left + Pad, y, box.Width - Row, Row), format);
                y += Row;

                foreach (var row in rows)
                {
                    // An offset of 4 centres the 12-pixel swatch in the 20-pixel row.
                    var swatch = new RectangleF(box.Left + Pad, y + 4, Swatch, Swatch);
                    using (var path = EelTheme.Rounded(swatch, 2.5f))
                    using (var brush = new SolidBrush(row.Key))
                    using (var pen = new Pen(EelTheme.RecessEdge, 1f) { LineJoin = LineJoin.Round })
                    {
                        graphics.FillPath(brush, path);
                        graphics.DrawPath(pen, path);
                    }

                    // Rows are told apart by their text alone, so the "unnamed" placeholder set in
                    // KeyRows is what selects the faded brush.
                    bool unnamed = row.Value == "unnamed";
                    graphics.DrawString(row.Value, text, unnamed ? quiet : ink,
                        new RectangleF(swatch.Right + Gap, y, box.Right - swatch.Right - Gap - Pad, Row), format);
                    y += Row;
                }
            }
        }
    }
}
