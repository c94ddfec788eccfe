using Eel.Core;
using Eel.Gh.Legend;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Eel.Gh
{
    /// <summary>
    /// Selecting wires, and dragging, inserting and removing their breaks.
    ///
    /// A wire is NOT a GH object and has no Selected flag of its own, so the
    /// selection is kept here, by key.
    /// </summary>
    internal static class WireEditor
    {
        /// <summary>
        /// Selection lives only in this static set, so it is shared by every canvas this is
        /// attached to and is not saved with the document.
        /// </summary>
        static readonly HashSet<WireKey> Chosen = new HashSet<WireKey>();

        /// How close a click has to be before it is the wire's.
        const float WirePickTolerance = 6f;

        /// How close a click has to be before it is a handle's.
        const float HandlePickRadius = 7f;

        public static IReadOnlyCollection<WireKey> Selection => Chosen;

        public static bool IsSelected(WireKey key) => Chosen.Contains(key);

        /// <summary>The wire a waypoint can be dragged on, or none.</summary>
        public static WireKey? Sole => Chosen.Count == 1 ? Chosen.First() : (WireKey?)null;

        public static void Attach(GH_Canvas canvas)
        {
            if (canvas is null) return;
            canvas.MouseDown += OnMouseDown;
            canvas.KeyDown += OnKey;
            // Ctrl press and release both repaint a selection, so whatever depends on the Ctrl
            // state is redrawn.
            canvas.KeyUp += OnKey;
        }

        private static void OnKey(object sender, KeyEventArgs e)
        {
            if (!(sender is GH_Canvas canvas)) return;

            // Escape clears an active isolation.
            if (e.KeyCode == Keys.Escape && WireIsolation.Active)
            {
                // While isolation is on, Escape is used up here and does nothing else.
                WireIsolation.Clear();
                return;
            }

            if (e.KeyCode == Keys.ControlKey && Chosen.Count > 0) canvas.Invalidate();
        }

        public static void ClearSelection() => Chosen.Clear();

        private static void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (!(sender is GH_Canvas canvas)) return;
            if (!WirePainter.Active) return;
            if (e.Button != MouseButtons.Left && e.Button != MouseButtons.Right) return;

            var document = canvas.Document;
            if (document is null) return;

            var store = DocumentBinder.For(document);
            if (store is null) return;

            // Work out the point in canvas space here.
            var mouse = new GH_CanvasMouseEvent(canvas.Viewport, e);
            var point = mouse.CanvasLocation;

            // `ModifierKeys` because MouseEventArgs carries no modifiers.
            var additive = Control.ModifierKeys.HasFlag(Keys.Shift);

            // A handle on the selected wire is grabbed first: it is the only
            // way to edit it at all. With Shift held only wires are picked.
            //
            // A LOCKED wire grabs none of this on a LEFT click. A right click
            // still raises the menu.
            var sole = Sole;
            // Handles are only tried when exactly one wire is selected and Shift is not held, so
            // Shift always picks wires, even on top of a handle.
            if (sole != null && !additive)
            {
                var run = FindRun(document, store, sole.Value);
                // Leaves the run null so a left click on a locked wire goes on to the label and
                // wire picking below.
                if (run?.Style?.Locked == true && e.Button == MouseButtons.Left) run = null;

                if (run != null && WireHandles.TryHit(WireHandles.Build(run.Route, run.Breaks), point, HandlePickRadius, out var handle))
                {
                    if (e.Button == MouseButtons.Right) { ShowMenu(canvas, document, store, handle, mouse, e); return; }

                    // Ctrl + left click on a hollow (move) handle takes its break away again.
                    if (Control.ModifierKeys.HasFlag(Keys.Control))
                    {
                        RemoveBreak(canvas, document, store, run.Key, handle);
                        return;
                    }

                    BeginDrag(canvas, document, store, run, handle, e);
                    return;
                }
            }

            // A label sits on its wire, so it is tried before the wire itself.
            if (e.Button == MouseButtons.Left && !additive && TryGrabLabel(canvas, document, store, point, e)) return;

            // Only wires in the visible region are tested for hits.
            var hit = NearestWire(document, store, point, canvas.Viewport.VisibleRegion);

            // Right click on a wire: if it is already part of what is
            // selected, the menu applies to all of it, otherwise the selection
            // is replaced first.
            if (e.Button == MouseButtons.Right)
            {
                if (hit is null) return;

                if (!Chosen.Contains(hit.Key))
                {
                    Chosen.Clear();
                    Chosen.Add(hit.Key);
                }
                canvas.Invalidate();
                ShowMenu(canvas, document, store, null, mouse, e);
                return;
            }

            var before = Chosen.Count;

            if (hit is null)
            {
                // An empty click forgets the selection.
                if (!additive) Chosen.Clear();
            }
            else if (additive)
            {
                // Shift toggles: it takes the wire out if it was selected, otherwise it adds it.
                if (!Chosen.Remove(hit.Key)) Chosen.Add(hit.Key);
            }
            else
            {
                Chosen.Clear();
                Chosen.Add(hit.Key);
            }

            // Repaints when the selection count changes or a wire was hit; a hit that swaps one
            // wire for another keeps the count the same.
            if (before != Chosen.Count || hit != null) canvas.Invalidate();
        }

        private static void ShowMenu(GH_Canvas canvas, GH_Document doc, WireStore store, WireHandle? handle, GH_CanvasMouseEvent mouse, MouseEventArgs e)
        {
            // Copies the keys now, so the menu works on the selection as it was when it opened
            // even if it changes while the menu is up.
            var keys = Chosen.ToList();
            var screen = canvas.PointToScreen(new Point(e.X, e.Y));
            canvas.ActiveInteraction = new WireMenuInteraction(canvas, mouse, () =>
            {
                WireMenu.Show(canvas, doc, store, keys, handle, screen);
            });
        }

        private static void RemoveBreak(GH_Canvas canvas, GH_Document doc, WireStore store, WireKey key, WireHandle handle)
        {
            var before = store.Get(key)?.Clone();
            var after = before?.Clone();
            // Only a move handle's Index names a break; an insert handle's is a segment's start.
            if (after == null || handle.Kind != WireHandleKind.Move || handle.Index < 0 || handle.Index >= after.Waypoints.Count) return;

            after.Waypoints.RemoveAt(handle.Index);
            // Anchors are forgotten once the waypoint list is reshaped, since they no longer match
            // it.
            WireAnchors.Forget(after);
            store.Set(key, after);
            doc?.UndoServer?.PushUndoRecord("Eel remove break", new WireStyleUndoAction(key, before, after));
            canvas.Invalidate();
        }

        private static void BeginDrag(GH_Canvas canvas, GH_Document doc, WireStore store, WireRun run, WireHandle handle, MouseEventArgs e)
        {
            var before = store.Get(run.Key)?.Clone();
            var style = before?.Clone() ?? new WireStyle();
            // The style is rebased onto the current grips before any index is worked out, so the
            // waypoint indices line up with the route being shown.
            WireAnchors.Rebase(style, run.SourceGrip, run.TargetGrip);

            int index;
            if (handle.Kind == WireHandleKind.Insert)
            {
                index = WireHandles.InsertIndex(run.Route, style.Waypoints, handle.Position);
                // An insert handle adds a waypoint where the handle is, and that new waypoint is
                // the one dragged.
                style.Waypoints.Insert(index, handle.Position);
            }
            else
            {
                index = handle.Index;
                if (index < 0 || index >= style.Waypoints.Count) return;
            }

            store.Set(run.Key, style);
            // The pre-drag copy goes to the interaction, which pushes a single undo record on
            // mouse-up that covers the insert as well.
            canvas.ActiveInteraction = new WireDragInteraction(canvas, new GH_CanvasMouseEvent(canvas.Viewport, e), doc, store, run.Key, index, before);
        }

        private static bool TryGrabLabel(GH_Canvas canvas, GH_Document doc, WireStore store, PointF point, MouseEventArgs e)
        {
            var legend = LegendComponent.In(doc);
            if (legend is null || !legend.ShowLabels) return false;

            foreach (var run in WireGraph.Runs(doc, store, canvas.Viewport.VisibleRegion, WirePainter.Field(doc)))
            {
                if (run.Display == GH_ParamWireDisplay.hidden) continue;
                // Labels on locked wires cannot be grabbed; a click on them falls through to wire
                // picking.
                if (run.Style?.Locked == true) continue;

                var text = WireLabels.TextFor(legend, run);
                if (string.IsNullOrEmpty(text)) continue;
                if (!WireLabels.BoxFor(run, text).Contains(point)) continue;

                canvas.ActiveInteraction = new LabelDragInteraction(canvas, new GH_CanvasMouseEvent(canvas.Viewport, e), doc, store, run.Key, run.Route);
                return true;
            }

            return false;
        }

        private static WireRun FindRun(GH_Document doc, WireStore store, WireKey key)
        {
            // Passes no clip region, so the selected wire is found even when it is off screen.
            foreach (var run in WireGraph.Runs(doc, store, null, WirePainter.Field(doc)))
            {
                if (run.Key.Equals(key)) return run;
            }
            return null;
        }

        private static WireRun NearestWire(GH_Document doc, WireStore store, PointF point, RectangleF clip)
        {
            WireRun nearest = null;
            var best = WirePickTolerance;

            foreach (var run in WireGraph.Runs(doc, store, clip, WirePainter.Field(doc)))
            {
                if (run.Display == GH_ParamWireDisplay.hidden) continue;

                var distance = WireHandles.DistanceToRoute(point, run.Route);
                // Written as !(distance > best) so a later wire at an equal distance wins, and
                // nothing further than the tolerance is ever picked.
                if (!(distance > best))
                {
                    nearest = run;
                    best = distance;
                }
            }

            return nearest;
        }
    }
}
