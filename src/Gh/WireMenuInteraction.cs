using System;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;

namespace Eel.Gh
{
    /// <summary>
    /// Takes the rest of a right-click on a wire, so the canvas opens no menu of its own, and
    /// opens the wire menu when the button comes up.
    /// </summary>
    internal sealed class WireMenuInteraction : GH_AbstractInteraction
    {
        private readonly Action _show;

        public WireMenuInteraction(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent, Action show)
            : base(canvas, mouseEvent, true)
        {
            _show = show;
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            // Cleared first, so the menu opens over a canvas that is free again.
            canvas.ActiveInteraction = null;
            _show?.Invoke();
            return GH_ObjectResponse.Release;
        }
    }
}
