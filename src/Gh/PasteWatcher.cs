using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Eel.Core;
using GH_IO.Serialization;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;

namespace Eel.Gh;

/// <summary>
/// Carries Eel's wire styling across a paste.
///
/// When objects are added, the clipboard is re-read with Grasshopper's own archive reader and
/// each clipboard object is matched to a pasted one of the same kind at the same position
/// relative to its set's upper-left pivot. The parameters of matched pairs give a map from old
/// to new guids, through which the styles of every open document are carried into this one,
/// as a single undoable step.
/// </summary>
internal static class PasteWatcher
{
    public static void Watch(GH_Document document)
    {
        if (document == null)
            return;
        document.ObjectsAdded += OnObjectsAdded;
    }

    private static void OnObjectsAdded(object sender, GH_DocObjectEventArgs e)
    {
        try
        {
            var document = sender as GH_Document;
            if (document == null)
                return;
            // Null entries are dropped before counting, so they cannot spoil the one-for-one
            // comparison with the clipboard.
            List<IGH_DocumentObject> added = e?.Objects?.Where(o => o != null).ToList();
            if (added == null || added.Count == 0)
                return;

            // The pasted set must match the clipboard's one for one.
            List<IGH_DocumentObject> clipboard = ClipboardObjects();
            // A count mismatch means this addition was not a paste of the clipboard, for example a
            // drop or an undo, so nothing is carried.
            if (clipboard == null || clipboard.Count != added.Count)
                return;

            Dictionary<Guid, Guid> map = BuildMap(clipboard, added);
            if (map == null || map.Count == 0)
                return;

            WireStore store = DocumentBinder.For(document);
            if (store == null)
                return;

            // The state before remapping is captured so that the undo record can restore it
            // exactly.
            string before = store.Serialise();

            int carried = 0;
            // Every open store is searched, because the copy may have come from another document.
            foreach (WireStore candidate in DocumentBinder.AllStores())
            {
                List<KeyValuePair<WireKey, WireStyle>> entries = candidate.Entries.ToList();
                carried += store.RemapFrom(entries, map);
            }
            if (carried == 0)
                return;

            // Exactly one undo record covers all carried styles. When nothing was carried, no
            // record is pushed.
            document.UndoServer?.PushUndoRecord("Eel paste wire styles",
                new WireStoreUndoAction(before, store.Serialise()));
            Grasshopper.Instances.ActiveCanvas?.Invalidate();
        }
        catch
        {
            // A paste must never fail because styling tags along.
        }
    }

    /// <summary>The objects on the system clipboard, re-read with GH's reader; null unless they are GH's.</summary>
    private static List<IGH_DocumentObject> ClipboardObjects()
    {
        string text;
        try
        {
            if (!Clipboard.ContainsText()) return null;
            text = Clipboard.GetText();
        }
        catch
        {
            return null;
        }
        // A cheap text check runs before the costlier XML parse. Any non-archive text returns null
        // here.
        if (string.IsNullOrEmpty(text) || text.IndexOf("<Archive", StringComparison.Ordinal) < 0)
            return null;

        try
        {
            var archive = new GH_Archive();
            if (!archive.Deserialize_Xml(text)) return null;
            var holder = new GH_Document();
            // The clipboard archive holds its objects as a document under "Clipboard".
            if (!archive.ExtractObject(holder, "Clipboard")) return null;
            return holder.Objects.Where(o => o != null).ToList();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Maps every clipboard object's params to the pasted ones, pairing each object with the
    /// first unmatched pasted object of the same kind whose pivot, relative to its set's origin,
    /// is the same. Returns null as soon as any object cannot be matched.
    /// </summary>
    private static Dictionary<Guid, Guid> BuildMap(IReadOnlyList<IGH_DocumentObject> oldObjects, IReadOnlyList<IGH_DocumentObject> newObjects)
    {
        PointF? clipboardOrigin = Origin(oldObjects), pasteOrigin = Origin(newObjects);
        if (clipboardOrigin == null || pasteOrigin == null) return null;

        var remaining = newObjects.ToList();
        var map = new Dictionary<Guid, Guid>();

        foreach (IGH_DocumentObject old in oldObjects)
        {
            PointF? wanted = Relative(old, clipboardOrigin.Value);
            if (wanted == null) return null;
            IGH_DocumentObject match = remaining.FirstOrDefault(candidate =>
            {
                // Matching requires the same component type as well as the same relative position.
                // Each pasted object is consumed once, so identical stacked objects pair in order.
                if (candidate.ComponentGuid != old.ComponentGuid) return false;
                PointF? relative = Relative(candidate, pasteOrigin.Value);
                // A tolerance of 0.5 absorbs float rounding in pivots without pairing neighbouring
                // objects.
                return relative != null && Math.Abs(relative.Value.X - wanted.Value.X) < 0.5f
                    && Math.Abs(relative.Value.Y - wanted.Value.Y) < 0.5f;
            });
            if (match == null) return null;
            remaining.Remove(match);
            MapParameters(old, match, map);
        }
        return map;
    }

    /// <summary>Pairs a component's inputs and outputs with its clone's, or a lone parameter with its clone.</summary>
    private static void MapParameters(IGH_DocumentObject from, IGH_DocumentObject to, IDictionary<Guid, Guid> map)
    {
        if (from is IGH_Component fromComponent && to is IGH_Component toComponent)
        {
            Pair(fromComponent.Params.Input, toComponent.Params.Input, map);
            Pair(fromComponent.Params.Output, toComponent.Params.Output, map);
            return;
        }
        if (from is IGH_Param fromParam && to is IGH_Param toParam)
            map[fromParam.InstanceGuid] = toParam.InstanceGuid;
    }

    private static void Pair(IList<IGH_Param> fromList, IList<IGH_Param> toList, IDictionary<Guid, Guid> map)
    {
        // Pairing is by index and covers only the shorter list, so params beyond a count mismatch
        // go unmapped.
        int count = Math.Min(fromList.Count, toList.Count);
        for (int i = 0; i < count; i++)
            map[fromList[i].InstanceGuid] = toList[i].InstanceGuid;
    }

    /// <summary>The upper-left pivot of a set of objects, or null when no pivot is readable.</summary>
    private static PointF? Origin(IReadOnlyList<IGH_DocumentObject> objects)
    {
        // Origin takes the minimum X and Y independently, so it can be a corner that no single
        // object occupies.
        float x = float.MaxValue, y = float.MaxValue;
        bool any = false;
        foreach (PointF p in objects.Select(Pivot).Where(p => p != null).Select(p => p.Value))
        {
            if (p.X < x) x = p.X;
            if (p.Y < y) y = p.Y;
            any = true;
        }
        return any ? new PointF(x, y) : (PointF?)null;
    }

    private static PointF? Relative(IGH_DocumentObject obj, PointF origin)
    {
        PointF? pivot = Pivot(obj);
        return pivot == null ? (PointF?)null : new PointF(pivot.Value.X - origin.X, pivot.Value.Y - origin.Y);
    }

    private static PointF? Pivot(IGH_DocumentObject obj)
    {
        try { return obj?.Attributes?.Pivot; }
        catch { return null; }
    }
}
