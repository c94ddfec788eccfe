/*
 * Lays out, draws and hit-tests a small pointed tag in place of a wireless component's usual box.
 * Layout sizes the tag from the nickname, places the name and colour swatch, and pins the single
 * parameter to the nose tip. Render draws the outline from Shape and the grip at Vertex, then the
 * name, the swatch and any subclass extras, all in the Wires channel. A left click on the swatch
 * opens a colour menu that sets the owner's accent through IEelAccent after recording an undo
 * event. Subclasses pick the nose side and may reserve leading width.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Eel.Gh.Wireless
{
    public abstract class WirelessAttributes : GH_ComponentAttributes
    {
        protected const int Height = 26;
        protected const int Pad = 8;
        protected const int Gap = 6;
        protected const int SwatchSize = 14;
        protected const int Nose = 18;

        protected RectangleF TextBox;
        protected RectangleF SwatchBox;

        protected WirelessAttributes(IGH_Component owner) : base(owner)
        {
        }

        protected static Font NameFont { get { return GH_FontServer.Standard; } }

        protected abstract bool PointsLeft { get; }
        protected virtual float LeadingWidth { get { return 0.0f; } }

        /// <summary>
        /// Pointing right puts the swatch before the name; pointing left puts the name first.
        /// </summary>
        bool SwatchFirst { get { return !PointsLeft; } }

        protected Color? Accent
        {
            // Null when the owner lacks IEelAccent or has no accent set.
            get { return (Owner as IEelAccent)?.Accent; }
        }

        const float StickerPad = 6.0f;

        /// <summary>
        /// The width sums both pads, the nose, the leading room, the swatch and its spacing, and
        /// the measured name plus 6. For a 40-unit name on a sender with no leading room: 8 + 0 +
        /// 14 + 6 + 40 + 8 + 18 = 94; a receiver's extra 22 gives 116. The box starts at Pivot.X
        /// and is centred vertically on Pivot.Y.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();

            // A blank nickname is measured as "?", the same text DrawName draws, so the name box
            // always fits its text.
            string nick = string.IsNullOrEmpty(Owner.NickName) ? "?" : Owner.NickName;
            int textWidth = TextRenderer.MeasureText(nick, NameFont).Width + 6;
            float inset = LeadingWidth + SwatchSize + StickerPad;

            float width = Pad + inset + textWidth + Pad + Nose;

            var bounds = new RectangleF(Pivot.X, Pivot.Y - Height * 0.5f, width, Height);
            Bounds = bounds;

            // Content starts past the nose when the nose is on the left; when it is on the right,
            // the nose fills the last Nose units of the width.
            float x = PointsLeft ? bounds.Left + Nose + Pad : bounds.Left + Pad;

            if (SwatchFirst)
            {
                x += LeadingWidth;
                SwatchBox = new RectangleF(x, bounds.Top + (Height - SwatchSize) * 0.5f, SwatchSize, SwatchSize);
                x += SwatchSize + StickerPad;
                TextBox = new RectangleF(x, bounds.Top, textWidth, Height);
            }
            else
            {
                TextBox = new RectangleF(x, bounds.Top, textWidth, Height);
                x += textWidth + Gap;
                SwatchBox = new RectangleF(x, bounds.Top + (Height - SwatchSize) * 0.5f, SwatchSize, SwatchSize);
            }

            // Runs last, so it replaces where base.Layout put the parameter.
            LayoutParameter(bounds);
        }

        // Wires only look right anchored mid-block, so the lone parameter always leaves from there.
        void LayoutParameter(RectangleF bounds)
        {
            // A left-pointing tag moves its first input and a right-pointing one its first output;
            // an empty list or missing attributes leaves the layout as it is.
            var parameters = PointsLeft ? Owner.Params.Input : Owner.Params.Output;

            if (parameters.Count == 0)
            {
                return;
            }

            var attributes = parameters[0].Attributes;

            if (attributes == null)
            {
                return;
            }

            float px = PointsLeft ? bounds.Left : bounds.Right;
            float py = bounds.Top + Height * 0.5f;

            attributes.Pivot = new PointF(px, py);
            // Zero width leaves the parameter no area of its own inside the tag.
            attributes.Bounds = new RectangleF(px, bounds.Top, 0, Height);
        }

        protected PointF Vertex
        {
            get
            {
                // The nose tip, the same point LayoutParameter gives the parameter pivot; DrawGrip
                // centres its dot here.
                return new PointF(PointsLeft ? Bounds.Left : Bounds.Right, Bounds.Top + Height * 0.5f);
            }
        }

        protected GraphicsPath Shape()
        {
            var bounds = Bounds;
            // Shrinking by 0.9 per side keeps the default 1.8-wide outline, which is centred on
            // the path, inside Bounds.
            bounds.Inflate(-0.9f, -0.9f);
            float mid = bounds.Top + bounds.Height * 0.5f;
            const float radius = 4.0f;

            // Five corners: the tip at mid-height, the two where the slanted sides meet the edges
            // Nose units in, and the two far corners, each rounded with radius 4.
            if (PointsLeft)
            {
                return EelTheme.RoundedPolygon(new[]
                {
                    new PointF(bounds.Left, mid),
                    new PointF(bounds.Left + Nose, bounds.Top),
                    new PointF(bounds.Right, bounds.Top),
                    new PointF(bounds.Right, bounds.Bottom),
                    new PointF(bounds.Left + Nose, bounds.Bottom)
                }, radius);
            }

            return EelTheme.RoundedPolygon(new[]
            {
                new PointF(bounds.Right, mid),
                new PointF(bounds.Right - Nose, bounds.Bottom),
                new PointF(bounds.Left, bounds.Bottom),
                new PointF(bounds.Left, bounds.Top),
                new PointF(bounds.Right - Nose, bounds.Top)
            }, radius);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // The tag is drawn in the Wires channel, after the owner's wires that the base draws
            // there; the base's component box in the Objects channel would cover it, so that
            // channel is left out.
            if (channel != GH_CanvasChannel.Objects)
            {
                base.Render(canvas, graphics, channel);
            }

            if (channel != GH_CanvasChannel.Wires)
            {
                return;
            }

            var smoothing = graphics.SmoothingMode;
            // Antialiasing is only for this draw; finally puts back the caller's mode even after
            // an early return or a caught exception.
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            try
            {
                DrawShape(graphics);
                DrawGrip(graphics);

                // Below this the captions only blur and cost a frame.
                if (canvas != null && canvas.Viewport.Zoom < 0.6f)
                {
                    return;
                }

                DrawName(graphics);
                DrawSwatch(graphics);
                RenderExtras(canvas, graphics);
            }
            catch
            {
                // Drawing must never take the canvas down.
            }
            finally
            {
                graphics.SmoothingMode = smoothing;
            }
        }

        /// <summary>
        /// Drawn last, above the name and swatch, and only at zoom 0.6 or more.
        /// </summary>
        protected virtual void RenderExtras(GH_Canvas canvas, Graphics graphics)
        {
        }

        void DrawShape(Graphics graphics)
        {
            // The fill starts from the locked or normal colour and is tinted by the accent. For
            // the edge, each later rule replaces the earlier one: the accent, then the warning or
            // error colour, then the selection colour with a 2.4 line.
            var accent = Accent;
            var top = Owner.Locked ? EelTheme.HiddenFill : EelTheme.CapsuleFill;
            var edge = EelTheme.CapsuleEdge;

            if (accent.HasValue)
            {
                top = EelTheme.Blend(top, accent.Value, 0.42f);
                edge = EelTheme.Blend(accent.Value, Color.White, 0.35f);
            }

            float width = 1.8f;

            switch (Owner.RuntimeMessageLevel)
            {
                case GH_RuntimeMessageLevel.Warning:
                    edge = Color.FromArgb(255, 235, 160, 50);
                    break;

                case GH_RuntimeMessageLevel.Error:
                    edge = Color.FromArgb(255, 210, 60, 45);
                    break;
            }

            if (Selected)
            {
                edge = Color.FromArgb(255, 240, 255, 248);
                width = 2.4f;
            }

            using (var path = Shape())
            using (var brush = new LinearGradientBrush(new RectangleF(Bounds.X, Bounds.Y - 1, Bounds.Width, Bounds.Height + 2), EelTheme.Blend(top, Color.White, 0.28f), top, LinearGradientMode.Vertical))
            using (var pen = new Pen(edge, width) { LineJoin = LineJoin.Round })
            {
                graphics.FillPath(brush, path);
                graphics.DrawPath(pen, path);
            }
        }

        void DrawGrip(Graphics graphics)
        {
            var point = Vertex;
            const float size = 7.2f;

            using (var outer = new SolidBrush(Color.FromArgb(255, 30, 34, 33)))
            {
                graphics.FillEllipse(outer, point.X - size * 0.5f, point.Y - size * 0.5f, size, size);
            }

            using (var inner = new SolidBrush(EelTheme.Blend(EelTheme.CapsuleFill, Color.White, 0.55f)))
            {
                const float hole = 3.4f;
                graphics.FillEllipse(inner, point.X - hole * 0.5f, point.Y - hole * 0.5f, hole, hole);
            }
        }

        void DrawName(Graphics graphics)
        {
            string text = string.IsNullOrEmpty(Owner.NickName) ? "?" : Owner.NickName;

            using (var brush = new SolidBrush(EelTheme.CapsuleText))
            using (var format = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center, FormatFlags = StringFormatFlags.NoWrap })
            {
                graphics.DrawString(text, NameFont, brush, TextBox, format);
            }
        }

        void DrawSwatch(Graphics graphics)
        {
            // Without an accent the swatch shows the edge colour, as the Default menu entry does.
            var fill = Accent ?? EelTheme.CapsuleEdge;

            using (var path = EelTheme.Rounded(SwatchBox, 3.0f))
            using (var brush = new SolidBrush(fill))
            using (var edge = new Pen(EelTheme.RecessEdge, 1.1f) { LineJoin = LineJoin.Round })
            {
                graphics.FillPath(brush, path);
                graphics.DrawPath(edge, path);
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only the swatch counts, and only for owners that hold an accent; other clicks go to
            // the base handler.
            if (e.Button == MouseButtons.Left && SwatchBox.Contains(e.CanvasLocation) && Owner is IEelAccent accented)
            {
                ShowColours(sender, accented);
                return GH_ObjectResponse.Handled;
            }

            return base.RespondToMouseDown(sender, e);
        }

        void ShowColours(GH_Canvas canvas, IEelAccent accented)
        {
            var menu = new ContextMenuStrip();

            foreach (var swatch in WirePalette.Swatches)
            {
                var colour = swatch.Value;
                // ARGB values are compared because Color equality also compares names, so a named
                // colour would not match an equal unnamed one.
                var entry = new ToolStripMenuItem(swatch.Key, WirePalette.Swatch(colour, 16))
                {
                    Checked = accented.Accent.HasValue && accented.Accent.Value.ToArgb() == colour.ToArgb()
                };
                entry.Click += (s, a) => Apply(accented, colour);
                menu.Items.Add(entry);
            }

            menu.Items.Add(new ToolStripSeparator());

            var reset = new ToolStripMenuItem("Default", WirePalette.Swatch(EelTheme.CapsuleEdge, 16))
            {
                Checked = !accented.Accent.HasValue
            };
            reset.Click += (s, a) => Apply(accented, null);
            menu.Items.Add(reset);

            WirePalette.DisposeOnClose(menu);
            menu.Show(canvas, canvas.PointToClient(Control.MousePosition));
        }

        void Apply(IEelAccent accented, Color? colour)
        {
            // Recorded before the accent changes, so the undo record holds the earlier colour.
            Owner.RecordUndoEvent("Eel component colour");
            accented.Accent = colour;
            Instances.ActiveCanvas?.Invalidate();
        }

        public override bool IsPickRegion(PointF point)
        {
            // Hit-testing follows the pointed outline, so the empty corners beside the nose, and
            // the 0.9-unit rim of Bounds, do not pick the tag.
            using (var path = Shape())
            {
                return path.IsVisible(point);
            }
        }
    }
}
