/*
 * Moves a wire's label along its route while the mouse button is held. Each mouse move projects
 * the cursor onto the stored route and writes the resulting fraction into a fresh copy of the
 * style held in the WireStore, so the store always holds the live position. Mouse-up records a
 * single undo step from the style captured at construction to the final one. Escape writes the
 * captured style back instead. Both paths end by clearing the canvas's active interaction and
 * repainting.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Eel.Core;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;

namespace Eel.Gh.Legend
{
  /// <summary>
  /// Drags a wire's legend along its own route, the way a component follows the cursor.
  /// </summary>
  internal sealed class LabelDragInteraction : GH_AbstractInteraction
  {
    readonly GH_Document _document;
    readonly WireStore _store;
    readonly WireKey _key;
    readonly IReadOnlyList<PointF> _route;
    readonly WireStyle _before;

    public LabelDragInteraction(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent,
      GH_Document document, WireStore store, WireKey key, IReadOnlyList<PointF> route)
      : base(canvas, mouseEvent, true)
    {
      _document = document;
      _store = store;
      _key = key;
      _route = route;
      // Snapshot taken before any movement, cloned so later edits cannot reach it; it is null when
      // the wire has no style yet, and MoveTo then leaves the store untouched.
      _before = store.Get(key)?.Clone();
    }

    public override GH_ObjectResponse RespondToMouseMove(GH_Canvas canvas, GH_CanvasMouseEvent e)
    {
      MoveTo(e.CanvasLocation);
      canvas.Invalidate();
      return GH_ObjectResponse.Handled;
    }

    public override GH_ObjectResponse RespondToMouseUp(GH_Canvas canvas, GH_CanvasMouseEvent e)
    {
      MoveTo(e.CanvasLocation);

      // Cloned again so the undo record owns a copy that later drags cannot change.
      var after = _store.Get(_key)?.Clone();
      // With no document or undo server, no record is pushed, but the label keeps its new
      // position.
      _document?.UndoServer?.PushUndoRecord("Eel move label", new WireStyleUndoAction(_key, _before, after));

      Finish(canvas);
      return GH_ObjectResponse.Release;
    }

    public override GH_ObjectResponse RespondToKeyDown(GH_Canvas canvas, KeyEventArgs e)
    {
      // Other keys fall through so the canvas can handle them.
      if (e.KeyCode != Keys.Escape) return GH_ObjectResponse.Ignore;

      // A clone is stored so _before stays unshared; when no style existed, null is written back.
      _store.Set(_key, _before?.Clone());
      Finish(canvas);
      return GH_ObjectResponse.Release;
    }

    void MoveTo(PointF location)
    {
      // A copy is changed and then Set, so the stored instance is never mutated in place and the
      // snapshots stay independent.
      var style = _store.Get(_key)?.Clone();
      if (style == null) return;

      style.LabelAt = WireHandles.FractionAlong(_route, location);
      _store.Set(_key, style);
    }

    void Finish(GH_Canvas canvas)
    {
      // Clearing the active interaction hands mouse handling back to the canvas.
      canvas.ActiveInteraction = null;
      canvas.Invalidate();
    }
  }
}
