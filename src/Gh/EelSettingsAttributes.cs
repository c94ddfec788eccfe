/*
 * Draws the settings component as a fixed box whose right part holds a switch for straight wires.
 * Layout places the box, the icon area and the switch from the pivot. RenderExtras paints the
 * switch over the box Grasshopper has already drawn, full when Straight is set and empty when it
 * is not. A left click inside the switch records an undo step, flips the setting, applies it and
 * repaints. Any other click goes to the base handling.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Eel.Gh
{
    /// <summary>
    /// The Eel component's face: its mark and the switch between Grasshopper's curves and
    /// Eel's straight runs.
    /// </summary>
    public class EelSettingsAttributes : EelAttributes
    {
        /// <summary>
        /// The box size in canvas units, measured from the pivot.
        /// </summary>
        const float Width = 92f, Height = 30f;

        readonly EelSettings _settings;
        RectangleF _switch;

        public EelSettingsAttributes(EelSettings owner) : base(owner)
        {
            _settings = owner;
        }

        protected override void Layout()
        {
            base.Layout();
            // Set after base.Layout, so the fixed size replaces the bounds the base computed.
            Bounds = new RectangleF(Pivot.X, Pivot.Y, Width, Height);
            m_innerBounds = new RectangleF(Pivot.X + 4f, Pivot.Y, 28f, Height);
            // With a width of 92 the switch runs from 44 to 84 right of the pivot, leaving 8 at
            // the edge. Its height of 18 starting at 6 centres it in the 30-high box.
            _switch = new RectangleF(Pivot.X + Width - 48f, Pivot.Y + 6f, 40f, 18f);
        }

        protected override void RenderExtras(GH_Canvas canvas, Graphics graphics)
        {
            // Kept so the finally block can put back the canvas's mode even if drawing throws.
            SmoothingMode smoothing = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            try
            {
                // The switch shows only fully off or fully on, always fully opaque.
                EelTheme.DrawSwitch(graphics, _switch, _settings.Straight ? 1f : 0f, 1f);
            }
            finally
            {
                graphics.SmoothingMode = smoothing;
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left && _switch.Contains(e.CanvasLocation))
            {
                // Recorded before the flip, so undo brings back the earlier setting.
                _settings.RecordUndoEvent("Eel straight wires");
                _settings.Straight = !_settings.Straight;
                // Pushes the new value into effect at once, before the canvas is redrawn.
                _settings.Apply();
                sender.Invalidate();
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDown(sender, e);
        }
    }
}
