/*
 * Resizes a sticky note by following the pointer from a press on its grip. The press point and the
 * starting size are captured once, and each move sets the size to the start plus the pointer's
 * offset, with the component applying its minimum. Releasing the button records a single undo step
 * for the whole drag. Escape restores the starting size and ends the interaction.
 */
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;

namespace Eel.Gh.Sticky
{
    /// <summary>Drags the sticky's corner until the mouse lets go; Escape puts the size back.
    /// See <see cref="StickyAttributes"/>.</summary>
    internal sealed class StickyResizeInteraction : GH_AbstractInteraction
    {
        private readonly StickyComponent _note;
        private readonly PointF _origin;
        private readonly float _startWidth;
        private readonly float _startHeight;
        /// <summary>
        /// Set by Resize when the current size differs from the starting size.
        /// </summary>
        private bool _changed;

        public StickyResizeInteraction(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent, StickyComponent note)
            : base(canvas, mouseEvent, true)
        {
            _note = note;
            _origin = mouseEvent.CanvasLocation;
            _startWidth = note.NoteWidth;
            _startHeight = note.NoteHeight;
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            Resize(e.CanvasLocation);
            canvas.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            // The release position is applied as well, so the final size matches where the button
            // was let go.
            Resize(e.CanvasLocation);
            // A press on the grip with no movement adds no undo step.
            if (_changed)
            {
                // The undo record captures the size before the drag, then the new size is put back.
                float width = _note.NoteWidth;
                float height = _note.NoteHeight;
                _note.NoteWidth = _startWidth;
                _note.NoteHeight = _startHeight;
                _note.RecordUndoEvent("Eel sticky size");
                _note.NoteWidth = width;
                _note.NoteHeight = height;
            }
            canvas.ActiveInteraction = null;
            canvas.Invalidate();
            return GH_ObjectResponse.Release;
        }

        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas canvas, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Escape) return GH_ObjectResponse.Ignore;
            // Escape restores the starting size and records no undo.
            _note.NoteWidth = _startWidth;
            _note.NoteHeight = _startHeight;
            _note.Attributes.ExpireLayout();
            canvas.ActiveInteraction = null;
            canvas.Invalidate();
            return GH_ObjectResponse.Release;
        }

        private void Resize(PointF at)
        {
            // Example: starting at 168 by 104 with the press at (300, 200), a pointer at (200,
            // 150) gives a width of 68, clamped to 90, and a height of exactly 54.
            _note.NoteWidth = _startWidth + (at.X - _origin.X);
            _note.NoteHeight = _startHeight + (at.Y - _origin.Y);
            // Expiring the layout makes Layout rebuild Bounds from the new size.
            _note.Attributes.ExpireLayout();
            _changed = _note.NoteWidth != _startWidth || _note.NoteHeight != _startHeight;
        }
    }
}
