/*
 * Moves one waypoint of one wire while the mouse drag lasts. Each move clones the stored style,
 * puts the cursor location at the fixed waypoint index and writes the clone back to the store.
 * Mouse up applies the final position and pushes one undo action that pairs the style from before
 * the drag with the current one. Escape writes the earlier style back and pushes no undo record.
 * Both endings clear the canvas's active interaction and repaint.
 */
using Eel.Core;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Eel.Gh
{
    /// <summary>
    /// Drags one waypoint of a wire.
    ///
    /// The waypoint follows the mouse until it comes up, when one undo record
    /// is pushed for the whole drag. Escape puts the wire back as it was.
    /// </summary>
    internal sealed class WireDragInteraction : GH_AbstractInteraction
    {
        private readonly GH_Document _document;
        private readonly WireStore _store;
        private readonly WireKey _key;
        private readonly int _index;
        /// <summary>
        /// A clone of the style passed in, used by both undo and Escape; null when none was passed.
        /// </summary>
        private readonly WireStyle _before;

        public WireDragInteraction(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent, GH_Document document, WireStore store, WireKey key, int index, WireStyle before)
            : base(canvas, mouseEvent, true)
        {
            _document = document;
            _store = store;
            _key = key;
            _index = index;
            _before = before?.Clone();
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            MoveTo(e.CanvasLocation);
            canvas.Invalidate();
            return GH_ObjectResponse.Capture;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            MoveTo(e.CanvasLocation);
            // Read after the last MoveTo, so the undo record holds where the waypoint finally
            // landed.
            var after = _store.Get(_key)?.Clone();

            _document?.UndoServer?.PushUndoRecord(
                "Eel wire waypoint",
                new WireStyleUndoAction(_key, _before, after));

            Finish(canvas);
            return GH_ObjectResponse.Release;
        }

        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas canvas, KeyEventArgs e)
        {
            // Any other key leaves the drag running.
            if (e.KeyCode != Keys.Escape) return GH_ObjectResponse.Ignore;
            _store.Set(_key, _before?.Clone());
            Finish(canvas);
            return GH_ObjectResponse.Release;
        }

        private void MoveTo(PointF location)
        {
            var style = _store.Get(_key)?.Clone();
            // A missing style or an index outside the waypoint list leaves the store as it is, so
            // that move is ignored.
            if (style == null || _index < 0 || _index >= style.Waypoints.Count) return;
            style.Waypoints[_index] = location;
            _store.Set(_key, style);
        }

        private void Finish(GH_Canvas canvas)
        {
            canvas.ActiveInteraction = null;
            canvas.Invalidate();
        }
    }
}
