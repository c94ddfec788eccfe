/*
 * Builds the right-click menu for one or more wires, named by their WireKey. Each editing item's
 * click goes through Edit, which changes a copy of every chosen wire's style, or through Apply
 * directly. Apply compares the store's serialised text before and after the change, pushes one
 * undo record only when the text differs, and repaints. Lock state is worked out across all chosen
 * wires and decides which items are enabled. The isolation items read the colours the wires are
 * drawn in and switch WireIsolation, leaving the store untouched.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Eel.Core;
using Eel.Gh.Legend;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using WinForms = System.Windows.Forms;

namespace Eel.Gh
{
    /// <summary>
    /// The wire menu.
    /// </summary>
    internal static class WireMenu
    {
        /// <summary>
        /// Shows nothing when no keys are given.
        /// </summary>
        public static void Show(GH_Canvas canvas, GH_Document document, WireStore store,
            IReadOnlyList<WireKey> keys, WireHandle? handle, Point screenLocation)
        {
            if (keys == null || keys.Count == 0) return;
            var menu = new WinForms.ContextMenuStrip();
            // One entry per key, in key order. A wire with no stored style gives null, which the
            // checks below treat as unlocked, not straight and uncoloured.
            List<WireStyle> styles = keys.Select(store.Get).ToList();
            WireStyle single = keys.Count == 1 ? styles[0] : null;
            // Any locked wire disables the edits; the lock item unlocks only when all are locked.
            bool locked = styles.Any(s => s?.Locked == true);
            bool allLocked = styles.All(s => s?.Locked == true);

            string noun = keys.Count == 1 ? "Wire" : keys.Count + " wires";
            menu.Items.Add(new WinForms.ToolStripMenuItem(locked ? noun + " (locked)" : noun) { Enabled = false });
            menu.Items.Add(new WinForms.ToolStripSeparator());
            // Clicking sets Locked to the same value on every chosen wire. With two wires where
            // only one is locked, the item reads "Lock" and is ticked, and a click locks both;
            // only when all are locked does it read "Unlock" and unlock all.
            var toggleLock = new WinForms.ToolStripMenuItem(allLocked ? "Unlock" : "Lock") { Checked = locked };
            toggleLock.Click += (s, e) => Edit(canvas, document, store, keys, style => style.Locked = !allLocked);
            menu.Items.Add(toggleLock);
            menu.Items.Add(new WinForms.ToolStripSeparator());

            // The break under the cursor can be removed on its own.
            if (!locked && keys.Count == 1 && handle.HasValue && handle.Value.Kind == WireHandleKind.Move && single != null && handle.Value.Index < single.Waypoints.Count)
            {
                // The index is captured when the menu is built and was checked against the wire's
                // waypoint count above. The removal is made on a copy of the style inside Edit.
                int index = handle.Value.Index;
                var removeBreak = new WinForms.ToolStripMenuItem("Remove this break");
                removeBreak.Click += (s, e) => Edit(canvas, document, store, keys, style =>
                {
                    style.Waypoints.RemoveAt(index);
                    WireAnchors.Forget(style);
                });
                menu.Items.Add(removeBreak);
                menu.Items.Add(new WinForms.ToolStripSeparator());
            }

            foreach (var pair in WirePalette.Swatches)
            {
                var colour = pair.Value;
                // A tick appears only for a single wire whose own colour matches the swatch by
                // ARGB value, so a multi-wire selection never shows one. The colour is copied into
                // a local on each pass, so each click sets its own swatch.
                var item = new WinForms.ToolStripMenuItem(pair.Key, WirePalette.Swatch(colour, 16)) { Checked = single != null && single.Colour.HasValue && single.Colour.Value.ToArgb() == colour.ToArgb(), Enabled = !locked };
                item.Click += (s, e) => Edit(canvas, document, store, keys, style => style.Colour = colour);
                menu.Items.Add(item);
            }
            menu.Items.Add(new WinForms.ToolStripSeparator());
            var straight = new WinForms.ToolStripMenuItem("Straighten") { Checked = styles.Any(s => s?.Direct == true), Enabled = !locked, ToolTipText = "Joins the two ends with one straight line, ignoring the routing" };
            // Every wire not already straight is the one to turn straight: straightening a
            // selection that is half-and-half should not be a toggle that needs two clicks.
            bool makeStraight = !styles.All(s => s?.Direct == true);
            // Three wires with one already straight give makeStraight = true, and the click
            // straightens all three. Only when every chosen wire is straight does the click clear
            // Direct on all of them.
            straight.Click += (s, e) => Edit(canvas, document, store, keys, style => style.Direct = makeStraight);
            menu.Items.Add(straight);
            menu.Items.Add(new WinForms.ToolStripSeparator());
            // Ticked when the single wire has no colour of its own, including when it has no
            // stored style at all. Choosing it still stores a style with Colour set to null; it
            // does not remove the entry.
            var grasshopper = new WinForms.ToolStripMenuItem("Grasshopper default") { Checked = keys.Count == 1 && (single == null || !single.Colour.HasValue), Enabled = !locked };
            grasshopper.Click += (s, e) => Edit(canvas, document, store, keys, style => style.Colour = null);
            menu.Items.Add(grasshopper);
            menu.Items.Add(new WinForms.ToolStripSeparator());
            var corners = new WinForms.ToolStripMenuItem("Corners") { Enabled = !locked };
            AddRadius(corners, canvas, document, store, keys, single, "Sharp", 0f);
            AddRadius(corners, canvas, document, store, keys, single, "Small", 4f);
            AddRadius(corners, canvas, document, store, keys, single, "Medium", 8f);
            AddRadius(corners, canvas, document, store, keys, single, "Large", 16f);
            menu.Items.Add(corners);
            // The isolation items sit between the corner presets and the break-removal items.
            AddIsolation(menu, document, store, keys);
            menu.Items.Add(new WinForms.ToolStripSeparator());
            var clear = new WinForms.ToolStripMenuItem("Remove all breaks") { Enabled = !locked && styles.Any(s => s != null && s.Waypoints.Count > 0) };
            clear.Click += (s, e) => Edit(canvas, document, store, keys, style => { style.Waypoints.Clear(); WireAnchors.Forget(style); });
            menu.Items.Add(clear);
            var reset = new WinForms.ToolStripMenuItem(keys.Count == 1 ? "Reset wire" : "Reset these wires") { Enabled = !locked && styles.Any(s => s != null) };
            // Reset removes the entries outright instead of editing copies, so other settings such
            // as corners go too. It is enabled only when no chosen wire is locked and at least one
            // has a stored style.
            reset.Click += (s, e) => Apply(canvas, document, store, () => { foreach (WireKey key in keys) store.Remove(key); });
            menu.Items.Add(reset);
            // Enabled whenever the store holds anything, even if every entry is locked; ResetAll
            // keeps the locked ones.
            var resetAll = new WinForms.ToolStripMenuItem("Reset all wires in this document") { Enabled = store.Count > 0 };
            resetAll.Click += (s, e) => ResetAll(canvas, document, store);
            menu.Items.Add(resetAll);
            WirePalette.DisposeOnClose(menu);
            menu.Show(screenLocation);
        }

        /// <summary>
        /// Isolation and its way out, on the right-click of the wire it is about.
        /// </summary>
        static void AddIsolation(WinForms.ContextMenuStrip menu, GH_Document document, WireStore store, IReadOnlyList<WireKey> keys)
        {
            // A view switch only: nothing in it belongs on the document's undo record.
            var chosen = new HashSet<WireKey>(keys);
            // The legend is looked up once and reused for each run's automatic colour.
            var legend = LegendComponent.In(document);
            var colours = new List<int>();
            // Walks every wire in the document, with no clip or obstacles, and keeps only the
            // chosen keys. Colours are collected as distinct ARGB integers.
            foreach (WireRun run in WireGraph.Runs(document, store))
            {
                if (!chosen.Contains(run.Key)) continue;
                // What is drawn: the wire's own colour, otherwise the legend's.
                Color? colour = run.Style?.Colour ?? WireLabels.AutoColourFor(legend, run);
                if (colour.HasValue && !colours.Contains(colour.Value.ToArgb())) colours.Add(colour.Value.ToArgb());
            }
            menu.Items.Add(new WinForms.ToolStripSeparator());
            // Isolation is offered only when the chosen wires resolve to exactly one drawn colour.
            // A red wire plus a wire whose legend colour is the same red count as one. Wires with
            // neither an own nor a legend colour add nothing, which can leave the count at zero.
            if (colours.Count == 1)
            {
                var colour = Color.FromArgb(colours[0]);
                var item = new WinForms.ToolStripMenuItem("Isolate this colour", WirePalette.Swatch(colour, 16));
                item.Click += (s, e) => WireIsolation.Isolate(colour);
                menu.Items.Add(item);
            }
            else
            {
                // Not hidden, because a menu item that is not there looks the same as one
                // that has been lost. It is unavailable, and says so.
                menu.Items.Add(new WinForms.ToolStripMenuItem("Isolate this colour")
                {
                    Enabled = false,
                    ToolTipText = colours.Count == 0 ? "These wires have no colour to isolate" : "The selection spans more than one colour",
                });
            }
            // The way out is listed only while an isolation is in force.
            if (WireIsolation.Active)
            {
                var show = new WinForms.ToolStripMenuItem("Show all (Esc)");
                show.Click += (s, e) => WireIsolation.Clear();
                menu.Items.Add(show);
            }
        }

        public static void ResetAll(GH_Canvas canvas, GH_Document document, WireStore store)
        {
            // Nothing happens, and nothing is recorded, when there is no store or it is empty.
            if (store == null || store.Count == 0) return;
            Apply(canvas, document, store, () =>
            {
                // Locked wires are the one thing the reset does not take.
                var locked = store.Entries.Where(entry => entry.Value?.Locked == true)
                    .Select(entry => new KeyValuePair<WireKey, WireStyle>(entry.Key, entry.Value.Clone())).ToList();
                store.Clear();
                foreach (var pair in locked) store.Set(pair.Key, pair.Value);
            });
        }

        static void AddRadius(WinForms.ToolStripMenuItem parent, GH_Canvas canvas, GH_Document document,
            WireStore store, IReadOnlyList<WireKey> keys, WireStyle single, string label, float radius)
        {
            // The tick uses a 0.01 tolerance because the stored radius is a float.
            var item = new WinForms.ToolStripMenuItem(label) { Checked = single != null && single.CornerRadius.HasValue && System.Math.Abs(single.CornerRadius.Value - radius) < 0.01f };
            item.Click += (s, e) => Edit(canvas, document, store, keys, style => style.CornerRadius = radius);
            parent.DropDownItems.Add(item);
        }

        /// <summary>
        /// Changes the given wires' styles, copied from wherever they already have one so
        /// a setting the menu does not touch survives, recorded as one undo step.
        /// </summary>
        private static void Edit(GH_Canvas canvas, GH_Document document, WireStore store, IReadOnlyList<WireKey> keys, System.Action<WireStyle> change)
        {
            Apply(canvas, document, store, () =>
            {
                foreach (WireKey key in keys)
                {
                    // A wire with no stored style starts from a new WireStyle. The change is made
                    // on this copy and then written back with Set.
                    WireStyle style = store.Get(key)?.Clone() ?? new WireStyle();
                    change(style);
                    store.Set(key, style);
                }
            });
        }

        /// <summary>
        /// When the serialised text is the same before and after, for example when a wire is given
        /// the colour it already has, no undo record is pushed and the canvas is not repainted. The
        /// store must not be null here, since Serialise is called on it.
        /// </summary>
        private static void Apply(GH_Canvas canvas, GH_Document document, WireStore store, System.Action edit)
        {
            string before = store.Serialise();
            edit();
            string after = store.Serialise();
            if (before == after) return;
            // With no document or undo server the store still changes, but no undo record is kept.
            document?.UndoServer?.PushUndoRecord("Eel wire style", new WireStoreUndoAction(before, after));
            canvas?.Invalidate();
        }
    }
}
