using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Eel.Core;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Eel.Gh;

/// <summary>
/// All the component and parameter boxes in a document, which wires are routed around.
/// </summary>
internal sealed class ObstacleField
{
    private readonly List<RectangleF> _boxes;

    // The laid-out board: every wire's waypoints, keyed by the link.
    private Dictionary<WireKey, List<PointF>> _board;

    // A hash of the document, its boxes, their connections and the wire styles; single routes
    // are memoised against it.
    private readonly int _stamp;

    // The latest field, reused while its stamp still matches.
    private static ObstacleField Last;

    /// <summary>Effort budget handed to the network router.</summary>
    private const int Budget = 80;

    private ObstacleField(List<RectangleF> boxes, int stamp)
    {
        _boxes = boxes;
        _stamp = stamp;
    }

    public static ObstacleField Gather(GH_Document doc)
    {
        var boxes = new List<RectangleF>();
        // The stamp is a summed hash, so collisions are possible. A collision would reuse a stale
        // field.
        int stamp = doc.DocumentID.GetHashCode();
        // The styles hold each wire's Straighten flag and breaks, which the board is laid from, so
        // a stale field would keep serving the routes of the styles before an edit.
        stamp += DocumentBinder.For(doc).Serialise().GetHashCode();
        foreach (IGH_DocumentObject o in doc.Objects)
        {
            if (o == null || o.Attributes == null) continue;
            if (!(o is IGH_Component || o is IGH_Param)) continue;
            var b = o.Attributes.Bounds;
            // Shrinking each box by 1 px keeps wires that run along an edge from counting as hits.
            // Boxes thinner than 2 px vanish and are skipped.
            b.Inflate(-1f, -1f);
            if (b.Width <= 0 || b.Height <= 0) continue;
            boxes.Add(b);
            // The stamp includes each param's *sources*, not only the positions:
            // connecting a link changes no box, so without this a stale field
            // would keep serving routes for a connection that no longer exists.
            if (o is IGH_Component component)
                foreach (var input in component.Params.Input)
                    foreach (var source in input.Sources)
                        stamp += source.InstanceGuid.GetHashCode() ^ input.InstanceGuid.GetHashCode();
            else if (o is IGH_Param param)
                foreach (var source in param.Sources)
                    stamp += source.InstanceGuid.GetHashCode() ^ param.InstanceGuid.GetHashCode();
            // The large multipliers spread the rounded edge coordinates across the hash, so a
            // one-pixel move changes the stamp.
            stamp += Round(b.Left) * 73856093 ^ Round(b.Top) * 19349663
                   ^ Round(b.Right) * 83492791 ^ Round(b.Bottom) * 50331653;
        }
        if (Last != null && Last._stamp == stamp) return Last;

        // Never rebuild while the user has the canvas: a relayout during a drag
        // would change wire geometry mid-gesture.
        if (Last != null && Busy()) return Last;

        // Boxes are sorted by left edge. Near relies on this order to stop its scan early.
        boxes.Sort((a, b) => a.Left.CompareTo(b.Left));
        return Last = new ObstacleField(boxes, stamp);
    }

    /// <summary>True while the canvas is in use, so an automatic rebuild is deferred.</summary>
    private static bool Busy()
    {
        try
        {
            GH_Canvas canvas = Instances.ActiveCanvas;
            if (canvas == null) return false;
            if (canvas.ActiveInteraction != null) return true; // dragging, selecting...
            return Control.MouseButtons != MouseButtons.None;
        }
        catch { return false; }
    }

    private static int Round(float value) => (int)Math.Round(value);

    /// <summary>Lays out every wire of the document once, against this field's boxes.</summary>
    public void Lay(GH_Document doc, WireStore store, bool avoid)
    {
        // A field lays its board at most once. Changes reach the board only through a new field
        // with a new stamp.
        if (_board != null || doc == null) return;

        var described = new List<WireLink>(WireGraph.Links(doc, store));
        // Input order, so every run lays the wires in the same sequence.
        described.Sort((a, b) =>
        {
            int c = a.From.X.CompareTo(b.From.X);
            if (c != 0) return c;
            int d = a.From.Y.CompareTo(b.From.Y);
            return d != 0 ? d : a.To.Y.CompareTo(b.To.Y);
        });

        List<List<PointF>> routed;
        if (avoid)
        {
            var ends = new List<WireEnds>(described.Count);
            foreach (WireLink link in described)
                ends.Add(new WireEnds
                {
                    From = link.From,
                    To = link.To,
                    Breaks = link.Direct ? new List<PointF>() : link.Breaks,
                    Straight = link.Direct,
                });
            var network = new WireNetwork(_boxes);
            routed = network.Route(ends, Budget);
            // The counters reflect only the most recent Lay; the direct path resets them to zero.
            Reconsidered = network.Reconsidered;
            Unfinished = network.Unfinished;
        }
        else
        {
            routed = new List<List<PointF>>(described.Count);
            foreach (WireLink link in described)
                routed.Add(link.Direct ? WireRouter.Straight(link.From, link.To) : WireRouter.Route(link.From, link.To, link.Breaks));
            Reconsidered = Unfinished = 0;
        }

        // Spreading runs on every route before keying, so laid routes already include the spacing.
        WireSpacing.Spread(routed, _boxes);
        var waypoints = new Dictionary<WireKey, List<PointF>>(described.Count);
        // This relies on routed being index-aligned with described. Duplicate keys keep the later
        // route.
        for (int i = 0; i < described.Count; i++) waypoints[described[i].Key] = routed[i];
        _board = waypoints;
    }

    /// <summary>Wires the solver gave a second look.</summary>
    public int Reconsidered { get; private set; }

    /// <summary>Wires the budget ran out on.</summary>
    public int Unfinished { get; private set; }

    public IReadOnlyList<RectangleF> Boxes => _boxes;

    /// <summary>The arrangement the board settled on.</summary>
    public IReadOnlyList<List<PointF>> Laid
        => _board != null ? new List<List<PointF>>(_board.Values) : new List<List<PointF>>();

    /// <summary>
    /// The route for one wire: the laid one if it still joins exactly these ends,
    /// else a memoised self-contained route.
    /// </summary>
    public List<PointF> RouteFor(WireKey key, PointF source, PointF target)
    {
        // A laid route is reused only while its endpoints still match within 0.01, so a moved port
        // falls through to a fresh route.
        if (_board != null && _board.TryGetValue(key, out List<PointF> incumbent)
            && Reaches(incumbent, source, target))
            return incumbent;

        // The stamp check stops a cache entry from surviving a layout change even when the ends
        // are unchanged.
        if (Cache.TryGetValue(key, out Entry entry) && entry.Stamp == _stamp
            && Same(entry.Source, source) && Same(entry.Target, target))
            return entry.Route;

        List<PointF> route = WireAvoidance.Route(source, target, Near(source, target));
        // The cache is shared by every field and cleared wholesale past 8000 entries to bound
        // memory.
        if (Cache.Count > 8000) Cache.Clear();
        Cache[key] = new Entry { Source = source, Target = target, Stamp = _stamp, Route = route };
        return route;
    }

    private List<RectangleF> Near(PointF a, PointF b)
    {
        // Margin around the link's bounding box.
        const float margin = 200f;
        var clip = RectangleF.FromLTRB(
            Math.Min(a.X, b.X) - margin, Math.Min(a.Y, b.Y) - margin,
            Math.Max(a.X, b.X) + margin, Math.Max(a.Y, b.Y) + margin);
        var near = new List<RectangleF>();
        for (int i = 0; i < _boxes.Count; i++)
        {
            RectangleF box = _boxes[i];
            // Because boxes are sorted by left edge, no later box can overlap once one starts
            // right of the clip.
            if (box.Left > clip.Right) break;
            if (box.Right < clip.Left || box.Top > clip.Bottom || box.Bottom < clip.Top) continue;
            near.Add(box);
        }
        return near;
    }

    private static bool Reaches(List<PointF> route, PointF source, PointF target)
        => route != null && route.Count >= 2 && Same(route[0], source) && Same(route[route.Count - 1], target);

    private static bool Same(PointF a, PointF b)
        => Math.Abs(a.X - b.X) < 0.01f && Math.Abs(a.Y - b.Y) < 0.01f;

    // Keyed on the whole link, not the target: one input can hold several links.
    private static readonly Dictionary<WireKey, Entry> Cache = new Dictionary<WireKey, Entry>();

    private struct Entry
    {
        public PointF Source, Target;
        public int Stamp;
        public List<PointF> Route;
    }
}
