using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Eel.Gh.Sticky
{
    /// <summary>The note, drawn on the canvas itself as the component's attributes rather than in a
    /// separate window.</summary>
    public class StickyAttributes : GH_ComponentAttributes
    {
        /// <summary>Padding around the text, in canvas units, so the text doesn't run into the edges.</summary>
        private const float Pad = 9f;

        /// <summary>How far the folded corner reaches.</summary>
        private const float Fold = 14f;

        /// <summary>Where the resize grip is, in canvas units, measured back from the bottom-right corner.</summary>
        private const float GripSize = 14f;

        private readonly StickyComponent _note;

        public StickyAttributes(StickyComponent owner)
            : base(owner)
        {
            _note = owner;
        }

        /// <summary>The corner you drag to resize the note.</summary>
        public RectangleF Grip => new RectangleF(
            Bounds.Right - GripSize, Bounds.Bottom - GripSize, GripSize, GripSize);

        /// <summary>
        /// Bounds are rebuilt from the component's stored size on every layout. The resize
        /// interaction only changes NoteWidth and NoteHeight and expires the layout.
        /// </summary>
        protected override void Layout()
        {
            // Pivot is where the note was dropped; everything else follows from the stored size, so a
            // resize is just `Bounds` catching up. No recompute step — the component is layout-only.
            base.Layout();
            Bounds = new RectangleF(
                Pivot.X, Pivot.Y, _note.NoteWidth, _note.NoteHeight);
        }

        //
        // Paint
        //

        /// <summary>The sheet itself: the note's colour, softened toward white so dark text reads.</summary>
        private Color Paper => EelTheme.Blend(_note.Colour, Color.White, 0.78f);

        /// <summary>
        /// The outline colour sits much closer to the note colour than Paper does (25% toward white
        /// against 78%), so the edge stays visible against the sheet.
        /// </summary>
        private Color Edge => EelTheme.Blend(_note.Colour, Color.White, 0.25f);

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // Only the objects pass draws the note; every other channel keeps the base behaviour.
            if (channel != GH_CanvasChannel.Objects)
            {
                base.Render(canvas, graphics, channel);
                return;
            }

            // The whole body sits in a try/catch, so a failed paint never escapes into the canvas repaint.
            var oldMode = graphics.SmoothingMode;
            // The old mode is put back in finally because the Graphics is shared with the rest of
            // the canvas paint.
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            try
            {
                // The sheet is drawn at every zoom so the note stays visible when zoomed out. Only
                // the text and the grip drop out below half zoom.
                DrawSheet(graphics);

                // Text and grip are only worth drawing once they'd read.
                if (canvas != null && canvas.Viewport.Zoom < 0.5f) return;

                DrawText(graphics);
                DrawGrip(graphics);
            }
            catch { /* best effort */ }
            finally { graphics.SmoothingMode = oldMode; }
        }

        private void DrawSheet(Graphics graphics)
        {
            // RectangleF is a struct, so inflating this copy leaves the layout Bounds untouched.
            var bounds = Bounds;
            // Nudge inward, so the stroke sits on the edge rather than straddling it.
            bounds.Inflate(-0.9f, -0.9f);

            // The sheet outline, with the top-right corner cut off for the fold.
            // This is five corners rather than four: the top-right corner is replaced by a
            // diagonal that reaches Fold units along each edge.
            using (var sheet = EelTheme.RoundedPolygon(new[]
            {
                new PointF(bounds.Left, bounds.Top),
                new PointF(bounds.Right - Fold, bounds.Top),
                new PointF(bounds.Right, bounds.Top + Fold),
                new PointF(bounds.Right, bounds.Bottom),
                new PointF(bounds.Left, bounds.Bottom),
            }, 3f))
            {
                // Slightly lighter at the top, fading to the paper colour below.
                using (var paperFill = new LinearGradientBrush(
                    new RectangleF(bounds.X, bounds.Y - 1, bounds.Width, bounds.Height + 2),
                    EelTheme.Blend(Paper, Color.White, 0.4f), Paper, LinearGradientMode.Vertical))
                {
                    graphics.FillPath(paperFill, sheet);
                    // A selected note gets a thicker, near-white outline in place of the edge
                    // colour.
                    float stroke = Selected ? 2.2f : 1.4f;
                    using (var pen = new Pen(
                        Selected ? Color.FromArgb(255, 240, 255, 248) : Edge, stroke)
                    { LineJoin = LineJoin.Round })
                    {
                        graphics.DrawPath(pen, sheet);
                    }
                }

                // The fold itself: a darker triangle, filled and outlined, so it reads as a corner
                // peeled up rather than a cut-off.
                using (var foldPath = EelTheme.RoundedPolygon(new[]
                {
                    new PointF(bounds.Right - Fold, bounds.Top),
                    new PointF(bounds.Right, bounds.Top + Fold),
                    new PointF(bounds.Right - Fold, bounds.Top + Fold),
                }, 2f))
                using (var foldFill = new SolidBrush(EelTheme.Blend(Paper, _note.Colour, 0.35f)))
                using (var foldLine = new Pen(Edge, 1.1f) { LineJoin = LineJoin.Round })
                {
                    graphics.FillPath(foldFill, foldPath);
                    graphics.DrawPath(foldLine, foldPath);
                }
            }
        }

        private void DrawText(Graphics graphics)
        {
            var text = _note.Text;
            // Null or empty text draws nothing, leaving the bare sheet.
            if (string.IsNullOrEmpty(text)) return;

            // Keep clear of the fold at the top right as well as the resize grip at the bottom right.
            var area = new RectangleF(
                Bounds.Left    + Pad,
                Bounds.Top     + Pad,
                Bounds.Width   - Pad * 2 - 4f,
                Bounds.Height  - Pad * 2);

            // EllipsisWord ends long text at a word boundary with an ellipsis, so it never spills
            // past the sheet.
            using (var brush = new SolidBrush(EelTheme.CapsuleText))
            using (var format = new StringFormat
            {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Near,
                Trimming = StringTrimming.EllipsisWord,
            })
            {
                graphics.DrawString(text, GH_FontServer.Standard, brush, area, format);
            }
        }

        private void DrawGrip(Graphics graphics)
        {
            // Three short diagonal strokes, the conventional resize affordance.
            var g = Grip;
            using (var pen = new Pen(EelTheme.Blend(Edge, Color.Black, 0.25f), 1.2f))
            {
                for (int i = 1; i <= 3; i++)
                {
                    // The insets are 3.4, 6.8 and 10.2. Each stroke runs from the bottom edge to
                    // the right edge, 2.5 units inside, so all three fit within the 14-unit grip.
                    float inset = i * 3.4f;
                    graphics.DrawLine(pen, g.Right - inset, g.Bottom - 2.5f, g.Right - 2.5f, g.Bottom - inset);
                }
            }
        }

        //
        // Mouse handling
        //

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // The grip test runs before the base handler; otherwise a press on the corner would
            // start an ordinary move of the object.
            if (e.Button == MouseButtons.Left && Grip.Contains(e.CanvasLocation))
            {
                // Resize on the canvas, through an interaction that follows the mouse until it lets go.
                sender.ActiveInteraction = new StickyResizeInteraction(sender, e, _note);
                return GH_ObjectResponse.Handled;
            }

            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // A double-click anywhere on the sheet, fold included, opens the editor.
            if (e.Button == MouseButtons.Left && Bounds.Contains(e.CanvasLocation))
            {
                Edit();
                return GH_ObjectResponse.Handled;
            }

            return base.RespondToMouseDoubleClick(sender, e);
        }

        /// <summary>Edits the note's text in a small modal box.</summary>
        private void Edit()
        {
            using (var window = new Form
            {
                Text = "Sticky",
                StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.SizableToolWindow,
                ClientSize = new Size(340, 220),
                MinimizeBox = false,
                MaximizeBox = false,
            })
            // Disposing the box leaves its font alone, so the font has its own using.
            using (var font = new Font("Segoe UI", 9f))
            using (var box = new TextBox
            {
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                AcceptsReturn = true,
                Dock = DockStyle.Fill,
                Text = _note.Text,
                Font = font,
            })
            using (var ok = new Button { Text = "OK", Dock = DockStyle.Right, DialogResult = DialogResult.OK, Width = 90 })
            using (var cancel = new Button { Text = "Cancel", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel, Width = 90 })
            using (var bar = new Panel { Dock = DockStyle.Bottom, Height = 34, Padding = new Padding(0, 4, 0, 0) })
            {
                bar.Controls.Add(cancel);
                bar.Controls.Add(ok);

                window.Controls.Add(box);
                window.Controls.Add(bar);
                window.AcceptButton = null; // Enter inside the box is a newline, not a confirm
                // Escape closes the box as Cancel, which leaves the text untouched.
                window.CancelButton = cancel;

                // The box is modal over the document editor, and nothing changes unless OK is
                // pressed.
                if (window.ShowDialog(Instances.DocumentEditor) != DialogResult.OK) return;
                // Unchanged text adds no undo step.
                if (box.Text == _note.Text) return;

                // The undo event is recorded before the assignment, so it captures the old text.
                _note.RecordUndoEvent("Eel sticky text");
                _note.Text = box.Text;
                Instances.ActiveCanvas?.Invalidate();
            }
        }

        /// <summary>
        /// The whole rectangle is pickable, including the folded corner.
        /// </summary>
        public override bool IsPickRegion(PointF point) => Bounds.Contains(point);
    }
}
