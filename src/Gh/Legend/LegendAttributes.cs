/*
 * Draws and handles the floating legend panel for a LegendComponent. Layout rebuilds the rows (one
 * per type family when colour-by-type is on, then one per wire colour in use) and stacks the
 * title, rows and three switches downward from Pivot to set Bounds. Render paints from the
 * rectangles Layout stored, so hit testing and drawing agree only after Layout has run. A click on
 * a switch records an undo, flips the owner's setting, expires the layout and starts the easing
 * timer. A click on a row opens a palette menu for a family row, or a text box that names a
 * colour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Eel.Core;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Eel.Gh.Legend
{
    // The capsule: a panel that floats over the document and names the wire colours.
    public class LegendAttributes : GH_ComponentAttributes
    {
        const float Pad = 10f;
        const float RowHeight = 22f;
        const float SwatchSize = 14f;
        const float Gap = 8f;
        const float SwitchW = 40f, SwitchH = 19f;

        /// <summary>
        /// One line of the key. Box is filled in by Layout only, and IsFamily decides whether a
        /// click recolours Family or renames Colour. Faint marks a colour with no meaning, which is
        /// drawn with the translucent brush.
        /// </summary>
        struct Row
        {
            public RectangleF Box;
            public Color Colour;
            public string Text;
            public bool Faint;
            public WireFamily Family;
            public bool IsFamily;
        }

        readonly LegendComponent _legend;
        readonly List<Row> _rows = new List<Row>();
        RectangleF _autoSwitch, _legendSwitch, _labelSwitch, _title;
        /// <summary>
        /// Switch knob positions from 0 (off) to 1 (on), passed to DrawSwitch. They start at the
        /// owner's settings so a new panel does not animate on its first paint.
        /// </summary>
        float _autoOn, _legendOn, _labelsOn;
        /// <summary>
        /// Created on the first Animate call and reused after that; it stops itself once all three
        /// knobs have settled.
        /// </summary>
        Timer _timer;

        public LegendAttributes(LegendComponent owner) : base(owner)
        {
            _legend = owner;
            _autoOn = owner.AutoColour ? 1 : 0;
            _legendOn = owner.ShowLegend ? 1 : 0;
            _labelsOn = owner.ShowLabels ? 1 : 0;
        }

        static Font RowFont => GH_FontServer.Standard;

        protected override void Layout()
        {
            base.Layout();
            // Rows must exist before measuring, because the panel width depends on their text.
            BuildRows();
            // An undo or redo changes the settings without a click, so the knobs ease to them here too.
            Animate(Instances.ActiveCanvas);

            // Width fits the widest text after the swatch and its gap, and the panel is never
            // narrower than EelPanel.Width.
            int width = TextRenderer.MeasureText("Legend", RowFont).Width;
            foreach (var row in _rows)
                width = Math.Max(width, (int)(SwatchSize + Gap) + TextRenderer.MeasureText(row.Text, RowFont).Width);
            // With the widest text at 120 px, w = max(EelPanel.Width, 10 + 120 + 6 + 10 = 146).
            float w = Math.Max(EelPanel.Width, Pad + width + 6 + Pad);

            float top = Pivot.Y + Pad;
            _title = new RectangleF(Pivot.X + Pad, top, w - 2 * Pad, RowHeight);
            top += RowHeight + 2;

            for (int i = 0; i < _rows.Count; i++)
            {
                var row = _rows[i];
                // Row is a struct, so this changes a copy and the next line writes it back;
                // without that, the list would keep the old Box.
                row.Box = new RectangleF(Pivot.X + Pad, top, w - 2 * Pad, RowHeight);
                _rows[i] = row;
                top += RowHeight;
            }
            if (_rows.Count == 0) top += RowHeight;   // room for the "nothing yet" line
            top += Gap / 2;

            // Each switch sits against the right padding, and its caption fills the space to its
            // left. With two rows the stack is 10 pad + 24 title + 44 rows + 4 gap, then the
            // switches at 82, 106 and 130 relative to Pivot.Y, giving a height of 130 + 19 + 10 =
            // 159.
            _autoSwitch = new RectangleF(Pivot.X + w - Pad - SwitchW, top, SwitchW, SwitchH);
            top += RowHeight + 2;
            _legendSwitch = new RectangleF(Pivot.X + w - Pad - SwitchW, top, SwitchW, SwitchH);
            top += RowHeight + 2;
            _labelSwitch = new RectangleF(Pivot.X + w - Pad - SwitchW, top, SwitchW, SwitchH);
            top += SwitchH + Pad;

            Bounds = new RectangleF(Pivot.X, Pivot.Y, w, top - Pivot.Y);
        }

        void BuildRows()
        {
            _rows.Clear();

            // Family rows appear only while colour-by-type is on. A family with no stored colour,
            // such as Unknown, gets no row.
            if (_legend.AutoColour)
                foreach (var family in WireTypes.Ordered)
                {
                    var colour = _legend.ColourFor(family);
                    if (colour == null) continue;
                    _rows.Add(new Row { Colour = colour.Value, Text = WireTypes.NameOf(family), Family = family, IsFamily = true });
                }

            // Colour rows come from the wires of the owner's document. A colour with no meaning
            // shows as "unnamed" in the faint brush.
            foreach (var colour in LegendComponent.ColoursInUse(Owner.OnPingDocument()))
            {
                string meaning = _legend.MeaningFor(colour);
                _rows.Add(new Row { Colour = colour, Text = string.IsNullOrEmpty(meaning) ? "unnamed" : meaning, Faint = string.IsNullOrEmpty(meaning) });
            }
        }

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            // All legend drawing happens on the Wires channel; other channels get the standard
            // component drawing, but for the Objects channel's box, which would cover it.
            if (channel != GH_CanvasChannel.Objects) base.Render(canvas, g, channel);
            // Skipping base.Render on the Objects channel leaves out the standard component box,
            // and everything below draws only on Wires.
            if (channel != GH_CanvasChannel.Wires) return;

            var previous = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            try
            {
                // The capsule is drawn before the zoom check, so it stays visible at any zoom.
                LegendPanel.DrawCapsule(g, Bounds, Selected, Owner);

                // From far away the legend is indistinguishable noise. The capsule stays, so you know
                // where it is; its contents wait until there is room for them.
                if (canvas != null && canvas.Viewport.Zoom < 0.6f) return;

                using (var ink = new SolidBrush(EelTheme.CapsuleText))
                using (var faint = new SolidBrush(Color.FromArgb(150, EelTheme.CapsuleText)))
                using (var format = Near())
                {
                    g.DrawString("Legend", GH_FontServer.StandardBold, ink, _title, format);

                    if (_rows.Count == 0)
                    {
                        // The hint takes the slot Layout reserved for an empty list, one row below
                        // the title.
                        var hint = new RectangleF(_title.X, _title.Bottom + 2, _title.Width, RowHeight);
                        g.DrawString("No coloured wires yet", RowFont, faint, hint, format);
                    }

                    foreach (var row in _rows)
                    {
                        var swatch = new RectangleF(row.Box.X, row.Box.Y + 4, SwatchSize, SwatchSize);
                        using (var path = EelTheme.Rounded(swatch, 3))
                        using (var fill = new SolidBrush(row.Colour))
                        using (var edge = new Pen(EelTheme.RecessEdge, 1.1f) { LineJoin = LineJoin.Round })
                        {
                            g.FillPath(fill, path);
                            g.DrawPath(edge, path);
                        }

                        // Text starts after the swatch and its gap and runs to the row's right
                        // edge; the Near format trims overflow with an ellipsis.
                        var text = new RectangleF(swatch.Right + Gap, row.Box.Y, row.Box.Right - swatch.Right - Gap, RowHeight);
                        g.DrawString(row.Text, RowFont, row.Faint ? faint : ink, text, format);
                    }

                    Caption(g, ink, format, "By type", _autoSwitch);
                    Caption(g, ink, format, "Show key", _legendSwitch);
                    Caption(g, ink, format, "Labels", _labelSwitch);
                }

                // The switches use the eased positions, so mid-animation a knob is drawn between
                // off and on.
                EelTheme.DrawSwitch(g, _autoSwitch, _autoOn, 1);
                EelTheme.DrawSwitch(g, _legendSwitch, _legendOn, 1);
                EelTheme.DrawSwitch(g, _labelSwitch, _labelsOn, 1);
            }
            catch
            {
                // Painting must never fail; the next paint repaints cleanly.
            }
            finally
            {
                g.SmoothingMode = previous;
            }
        }

        void Caption(Graphics g, Brush ink, StringFormat format, string text, RectangleF box)
        {
            // The caption spans from the panel's left padding to the switch's left edge,
            // vertically aligned with the switch.
            g.DrawString(text, RowFont, ink, new RectangleF(Bounds.Left + Pad, box.Y, box.Left - Bounds.Left - Pad, box.Height), format);
        }

        /// <summary>
        /// Left-aligned, vertically centred, single-line text with ellipsis trimming. Each call
        /// returns a new StringFormat, which the caller disposes.
        /// </summary>
        static StringFormat Near() => new StringFormat
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Center,
            FormatFlags = StringFormatFlags.NoWrap,
            Trimming = StringTrimming.EllipsisCharacter,
        };

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Other buttons, such as the right-click menu, go to the base handler untouched.
            if (e.Button != MouseButtons.Left)
                return base.RespondToMouseDown(sender, e);

            // The switches are tested before the rows, and the first box hit wins and consumes the
            // click.
            if (Toggle(sender, _autoSwitch, e, "Eel colour by type", () => _legend.AutoColour = !_legend.AutoColour)) return GH_ObjectResponse.Handled;
            if (Toggle(sender, _legendSwitch, e, "Eel show key", () => _legend.ShowLegend = !_legend.ShowLegend)) return GH_ObjectResponse.Handled;
            if (Toggle(sender, _labelSwitch, e, "Eel wire labels", () => _legend.ShowLabels = !_legend.ShowLabels)) return GH_ObjectResponse.Handled;

            foreach (var row in _rows)
                if (row.Box.Contains(e.CanvasLocation))
                {
                    // Family rows pick a palette colour; plain colour rows are renamed.
                    if (row.IsFamily) Recolour(sender, row.Family);
                    else Rename(sender, row.Colour);
                    return GH_ObjectResponse.Handled;
                }

            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>
        /// Returns false with no side effects when the click misses the box. The undo event is
        /// recorded before the flip, so the recorded state is the one before the click.
        /// </summary>
        bool Toggle(GH_Canvas canvas, RectangleF box, GH_CanvasMouseEvent e, string what, Action flip)
        {
            if (!box.Contains(e.CanvasLocation))
                return false;

            Owner.RecordUndoEvent(what);
            flip();
            // Expiring the layout rebuilds the rows; turning "By type" off, for instance, removes
            // the family rows.
            Owner.Attributes.ExpireLayout();
            Animate(canvas);
            canvas.Invalidate();
            return true;
        }

        // One item per swatch, in the same palette the wires use, so the legend and the document
        // speak the same language.
        void Recolour(GH_Canvas canvas, WireFamily family)
        {
            // One item per palette swatch, checked when its ARGB matches the family's current
            // colour. Comparing ToArgb values avoids Color equality, which also compares names.
            var menu = new ContextMenuStrip();
            foreach (var swatch in WirePalette.Swatches)
            {
                var colour = swatch.Value;
                var item = new ToolStripMenuItem(swatch.Key, WirePalette.Swatch(colour, 16))
                {
                    Checked = _legend.ColourFor(family)?.ToArgb() == colour.ToArgb(),
                };
                item.Click += (s, a) =>
                {
                    // The click handler records the undo, stores the colour, and expires the
                    // layout so the row swatch updates.
                    Owner.RecordUndoEvent("Eel family colour");
                    _legend.SetFamilyColour(family, colour);
                    Owner.Attributes.ExpireLayout();
                    canvas.Invalidate();
                };
                menu.Items.Add(item);
            }
            // The menu and its swatch images are handed to WirePalette.DisposeOnClose rather than
            // disposed here.
            WirePalette.DisposeOnClose(menu);
            menu.Show(canvas, canvas.PointToClient(Control.MousePosition));
        }

        void Rename(GH_Canvas canvas, Color colour)
        {
            var menu = new ContextMenuStrip();
            // The box starts with the colour's current meaning, or empty if it has none.
            var box = new GH_MenuTextBox(menu, _legend.MeaningFor(colour), true);
            box.KeyDown += (s, a) =>
            {
                // Only Return commits. A blank entry removes the meaning in SetMeaning, so the row
                // goes back to "unnamed".
                if (a.KeyCode != Keys.Return) return;
                Owner.RecordUndoEvent("Eel legend");
                _legend.SetMeaning(colour, box.Text);
                Owner.Attributes.ExpireLayout();
                canvas.Invalidate();
                menu.Close();
            };
            // Not freed on close: under Mono a menu closed from Return keeps the keyboard until the
            // next click, and a freed one there ends the program.
            menu.Show(canvas, canvas.PointToClient(Control.MousePosition));
        }

        // The switches ease towards their new state rather than snapping.
        void Animate(GH_Canvas canvas)
        {
            if (_timer == null)
            {
                _timer = new Timer { Interval = 15 };
                _timer.Tick += (s, a) =>
                {
                    // Each tick moves every knob 30% of the remaining distance: from 0 toward 1 it
                    // reads 0.3, 0.51, 0.657 and so on. The remaining gap is 0.7^n, which falls
                    // below 0.01 at tick 13, about 195 ms at 15 ms per tick; then all three snap
                    // to target and the timer stops.
                    float autoTarget = _legend.AutoColour ? 1 : 0, legendTarget = _legend.ShowLegend ? 1 : 0, labelsTarget = _legend.ShowLabels ? 1 : 0;
                    _autoOn += (autoTarget - _autoOn) * 0.3f;
                    _legendOn += (legendTarget - _legendOn) * 0.3f;
                    _labelsOn += (labelsTarget - _labelsOn) * 0.3f;
                    if (Math.Abs(autoTarget - _autoOn) < 0.01f && Math.Abs(legendTarget - _legendOn) < 0.01f && Math.Abs(labelsTarget - _labelsOn) < 0.01f)
                    {
                        _autoOn = autoTarget; _legendOn = legendTarget; _labelsOn = labelsTarget;
                        _timer.Stop();
                    }
                    // The canvas captured here is the one from the first Animate call, and later
                    // calls do not replace it. The null check covers a missing active canvas
                    // during Layout.
                    canvas?.Invalidate();
                };
            }
            _timer.Start();
        }
    }
}
