using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Eel.Gh.Gate
{
    /// <summary>
    /// The on-canvas control for Eel Gate: one button beside each input's field, and
    /// the component's icon in the gap between the buttons and the outputs. The
    /// component is widened to make room, and the outputs are shifted to match.
    /// </summary>
    public class GateAttributes : EelAttributes
    {
        const int Size = 16;
        const int Gap = 6;
        const float IconHalf = 13;

        readonly GateComponent _gate;
        RectangleF _icon;
        RectangleF[] _buttons = new RectangleF[0];

        public GateAttributes(GateComponent owner) : base(owner) { _gate = owner; }

        protected override void Layout()
        {
            // Base layout runs first so the input fields have their bounds.
            base.Layout();

            Rectangle rectangular = GH_Convert.ToRectangle(Bounds);
            var inputs = Owner.Params.Input;

            // Buttons start one Gap right of the widest input field.
            float border = rectangular.Left;
            foreach (IGH_Param p in inputs)
                if (p.Attributes != null) border = System.Math.Max(border, p.Attributes.Bounds.Right);
            border += Gap;

            float innerEdge = border + Size + Gap + IconHalf;
            float mid = rectangular.Left + rectangular.Width * 0.5f;
            // The overlap past the middle is doubled and never less than 28; with innerEdge 150
            // and mid 100 the component grows by 100.
            float margin = System.Math.Max(28f, (innerEdge - mid) * 2f);
            // Rounded up so the integer width covers the whole margin.
            rectangular.Width += (int)System.Math.Ceiling(margin);
            Bounds = rectangular;
            // Outputs move by the same margin so they stay on the widened right edge.
            ShiftOutputs(margin);

            _buttons = new RectangleF[inputs.Count];
            for (int i = 0; i < inputs.Count; i++)
            {
                // An input without attributes gives an empty field, placing its button around y =
                // 0.
                RectangleF field = inputs[i].Attributes?.Bounds ?? RectangleF.Empty;
                float y = field.Y + field.Height * 0.5f;
                _buttons[i] = new RectangleF(border, y - Size * 0.5f, Size, Size);
            }

            float gateMid = rectangular.Top + rectangular.Height * 0.5f;
            float left = border + Size + Gap;
            float right = rectangular.Right;
            foreach (IGH_Param p in Owner.Params.Output)
                if (p.Attributes != null) right = System.Math.Min(right, p.Attributes.Bounds.Left);
            right -= Gap;
            // When buttons and outputs leave no room, the icon sits just right of the buttons.
            float iconAt = right > left ? (left + right) * 0.5f : left + IconHalf;
            // The icon is centred on iconAt and on the component's middle.
            _icon = new RectangleF(iconAt - IconHalf, gateMid - IconHalf, IconHalf * 2, IconHalf * 2);
        }

        protected override void RenderExtras(GH_Canvas canvas, Graphics graphics)
        {
            // Below 0.6 zoom nothing extra is drawn, though the buttons still respond to clicks.
            if (canvas != null && canvas.Viewport.Zoom < 0.6f) return;

            SmoothingMode smoothing = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            try
            {
                Bitmap icon = Owner.Icon_24x24;
                if (icon != null && _icon.Width > 0)
                    graphics.DrawImage(icon, _icon.X, _icon.Y, _icon.Width, _icon.Height);

                for (int i = 0; i < _buttons.Length; i++)
                    Draw(graphics, _buttons[i], _gate.IsLive(i));
            }
            catch
            {
                // The canvas is redrawn constantly; a draw that throws would be thrown on
                // every frame until something changed, and a button is never worth that.
            }
            finally
            {
                graphics.SmoothingMode = smoothing;
            }
        }

        // Recessed when off and accent when live; a live button also wears a sheen so
        // pressed reads as depth and not only as colour.
        static void Draw(Graphics graphics, RectangleF box, bool live)
        {
            using (var path = EelTheme.Rounded(box, 4))
            {
                Color fill = live ? EelTheme.Accent : EelTheme.Recess;
                Color line = live ? EelTheme.CapsuleEdge : EelTheme.RecessEdge;

                using (var brush = new SolidBrush(fill)) graphics.FillPath(brush, path);
                using (var pen = new Pen(line, live ? 1.6f : 1.1f) { LineJoin = LineJoin.Round })
                    graphics.DrawPath(pen, path);

                if (!live) return;

                // The sheen, inset so it never crosses the rim.
                using (var sheen = EelTheme.Rounded(
                    new RectangleF(box.X + 3, box.Y + 2.5f, box.Width - 6, box.Height * 0.34f), 2))
                using (var high = new SolidBrush(Color.FromArgb(90, 255, 255, 255)))
                    graphics.FillPath(high, sheen);
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                for (int i = 0; i < _buttons.Length; i++)
                {
                    if (!_buttons[i].Contains(e.CanvasLocation)) continue;
                    // Recorded before Press so undo returns the earlier selection.
                    _gate.RecordUndoEvent("Eel gate");
                    // Shift held makes the press additive.
                    _gate.Press(i, (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift);
                    _gate.ExpireSolution(true);
                    return GH_ObjectResponse.Handled;
                }
            }
            return base.RespondToMouseDown(sender, e);
        }
    }
}
