using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Eel.Core;
using Grasshopper.Kernel;

namespace Eel.Gh
{
    /// <summary>
    /// Every wire in a document, read from the components and their parameters.
    /// </summary>
    internal static class WireGraph
    {
        public static IEnumerable<WireRun> Runs(GH_Document doc, WireStore store, RectangleF? clip = null, ObstacleField obstacles = null)
        {
            // A null document yields nothing, and the obstacle field is then never laid.
            if (doc == null) yield break;
            // Lay the obstacles once: every wire that has to detour asks the same field.
            obstacles?.Lay(doc, store, WirePainter.AvoidComponents);

            foreach (IGH_DocumentObject docObj in doc.Objects)
            {
                // A component offers its inputs; a free-floating parameter is its own single
                // input. Anything else has no wires ending on it and is skipped.
                IEnumerable<IGH_Param> inputs = (docObj as IGH_Component)?.Params.Input
                    ?? (docObj is IGH_Param p ? (IEnumerable<IGH_Param>)new[] { p } : null);
                if (inputs == null) continue;
                foreach (IGH_Param input in inputs)
                {
                    foreach (WireRun run in RunsFor(input, store, clip, obstacles)) yield return run;
                }
            }
        }

        /// <summary>
        /// One parameter's wires.
        /// </summary>
        private static IEnumerable<WireRun> RunsFor(IGH_Param input, WireStore store, RectangleF? clip, ObstacleField obstacles)
        {
            if (input == null) yield break;
            // Only inputs decide which wires exist, so each wire is read once, at the end it
            // reaches, and never again from its source.
            if (input.SourceCount == 0) yield break;
            IGH_Attributes target = input.Attributes;
            if (target == null) yield break;
            if (!target.HasInputGrip) yield break;   // collapsed components draw no wires
            GH_ParamWireDisplay display = input.WireDisplay;
            // Read once per input because every wire into it shares the same target selection.
            bool targetSelected = Selected(target);
            foreach (IGH_Param source in input.Sources)
            {
                IGH_Attributes from = source?.Attributes;
                if (from == null || !from.HasOutputGrip) continue;
                // A wire leaving a collapsed component's output is not drawn either.
                WireKey key = new WireKey(source.InstanceGuid, input.InstanceGuid);
                WireStyle style = store?.Get(key);
                PointF a = from.OutputGrip;
                PointF b = target.InputGrip;
                // Breaks are resolved against the current grip positions, so pinned bends follow
                // the components when they move.
                var breaks = WireAnchors.Resolve(style?.Waypoints, style?.SourceAnchor, style?.TargetAnchor, a, b);
                // A wire is dropped only when its widened bounds miss the clip; with no clip every
                // wire is returned.
                if (clip != null && !clip.Value.IntersectsWith(Bounds(a, b, breaks, obstacles != null))) continue;
                yield return new WireRun
                {
                    Key = key,
                    Style = style,
                    Source = source,
                    Target = input,
                    Display = display,
                    SourceSelected = Selected(from),
                    TargetSelected = targetSelected,
                    SourceGrip = a,
                    TargetGrip = b,
                    Breaks = breaks,
                    // Straight is its own road, fixed by the request rather than chosen
                    // around the boxes.
                    Route = style?.Direct == true
                        ? WireRouter.Straight(a, b)
                        // A wire breaks where it is pinned; otherwise it detours round the
                        // obstacles when there are any.
                        : breaks.Count > 0 || obstacles == null
                            ? WireRouter.Route(a, b, breaks)
                            : obstacles.RouteFor(key, a, b),
                };
            }
        }

        /// <summary>
        /// The box covers both grips and every break, grown by a margin for what is drawn beyond
        /// them. A detour can swing far outside its ends, so it gets 160 units instead of 12. For
        /// a=(0,0), b=(100,50) and no breaks, a plain wire gives (-12,-12)-(112,62).
        /// </summary>
        static RectangleF Bounds(PointF a, PointF b, List<PointF> breaks, bool detours)
        {
            float left = Math.Min(a.X, b.X), right = Math.Max(a.X, b.X);
            float top = Math.Min(a.Y, b.Y), bottom = Math.Max(a.Y, b.Y);
            if (breaks != null) foreach (PointF h in breaks)
            {
                left = Math.Min(left, h.X); right = Math.Max(right, h.X);
                top = Math.Min(top, h.Y); bottom = Math.Max(bottom, h.Y);
            }
            float clearance = detours ? 160f : 12f;
            return RectangleF.FromLTRB(left - clearance, top - clearance, right + clearance, bottom + clearance);
        }

        static bool Selected(IGH_Attributes attributes)
        {
            // Any failure reading the selection counts as not selected, so one bad object cannot
            // stop the listing.
            try { return attributes.GetTopLevel?.Selected == true; } catch { return false; }
        }

        /// <summary>
        /// The two ends of every wire the document draws, in the terms the break handles
        /// are anchored by: the output a wire leaves and the input it reaches.
        /// </summary>
        internal static IEnumerable<WireLink> Links(GH_Document doc, WireStore store)
        {
            // Applies the same filters as RunsFor, so every link matches a drawn wire, but without
            // clipping or routing.
            if (doc == null) yield break;
            foreach (IGH_DocumentObject docObj in doc.Objects)
            {
                IEnumerable<IGH_Param> inputs = (docObj as IGH_Component)?.Params.Input
                    ?? (docObj is IGH_Param p ? (IEnumerable<IGH_Param>)new[] { p } : null);
                if (inputs == null) continue;
                foreach (IGH_Param input in inputs)
                {
                    if (input == null || input.SourceCount == 0) continue;
                    IGH_Attributes target = input.Attributes;
                    if (target == null || !target.HasInputGrip) continue;
                    foreach (IGH_Param source in input.Sources)
                    {
                        IGH_Attributes from = source?.Attributes;
                        if (from == null || !from.HasOutputGrip) continue;
                        WireKey key = new WireKey(source.InstanceGuid, input.InstanceGuid);
                        WireStyle style = store?.Get(key);
                        yield return new WireLink
                        {
                            Key = key,
                            Direct = style?.Direct == true,
                            From = from.OutputGrip,
                            To = target.InputGrip,
                            Breaks = WireAnchors.Resolve(style?.Waypoints, style?.SourceAnchor, style?.TargetAnchor, from.OutputGrip, target.InputGrip),
                        };
                    }
                }
            }
        }
    }

    /// <summary>
    /// The wires and the objects on a canvas, narrowed to what a colour isolation asks
    /// about. A session-wide switch rather than a field on <see cref="WireStore"/>.
    /// </summary>
    internal static class WireIsolation
    {
        /// <summary>Set while isolating; null when every wire is shown again.</summary>
        public static Color? Colour { get; private set; }

        /// <summary>
        /// True exactly while a colour is set.
        /// </summary>
        public static bool Active => Colour.HasValue;

        public static void Isolate(Color colour)
        {
            Colour = colour;
            Grasshopper.Instances.ActiveCanvas?.Invalidate();
        }

        public static void Clear()
        {
            // Clearing when nothing is isolated does nothing and leaves the canvas alone.
            if (Colour == null) return;
            Colour = null;
            Grasshopper.Instances.ActiveCanvas?.Invalidate();
        }

        /// <summary>
        /// Whether a wire is the one to keep. The colour is the one that is drawn: the
        /// wire's own, otherwise the one assigned.
        /// </summary>
        public static bool Matches(WireStyle style, Color? assigned = null)
        {
            // With no isolation every wire matches.
            if (Colour == null) return true;
            Color? drawn = style?.Colour ?? assigned;
            // Colours are compared by ARGB value, so a named colour and the same colour built from
            // numbers count as one. A wire with no drawn colour never matches.
            return drawn.HasValue && drawn.Value.ToArgb() == Colour.Value.ToArgb();
        }

        /// <summary>The components the kept wires join, which are the only ones to keep lit.</summary>
        public static HashSet<Guid> LitObjects(GH_Document document, WireStore store)
        {
            var lit = new HashSet<Guid>();
            // Empty when nothing is isolated: nothing is lit, and nothing needs to be.
            if (document == null || Colour == null) return lit;
            foreach (WireRun run in WireGraph.Runs(document, store))
            {
                // Uses the same drawn-colour rule as the menu, so the lit components agree with
                // the wires left visible.
                if (!Matches(run.Style, Legend.WireLabels.AutoColourFor(Legend.LegendComponent.In(document), run))) continue;
                // Both ends' top-level owners stay lit, so a parameter inside a component lights
                // the whole component.
                Add(lit, run.Source);
                Add(lit, run.Target);
            }
            return lit;
        }

        /// <summary>Whether an object is Eel's own furniture, which must never be dimmed away.</summary>
        public static bool IsChrome(IGH_DocumentObject obj)
            => obj is EelSettings || obj is Legend.LegendComponent || obj is Sticky.StickyComponent;

        static void Add(HashSet<Guid> lit, IGH_Param param)
        {
            try
            {
                // Errors reading a parameter's owner are swallowed, and that parameter simply adds
                // nothing.
                if (param?.Attributes?.GetTopLevel?.DocObject is IGH_DocumentObject owner)
                    lit.Add(owner.InstanceGuid);
            }
            catch { }
        }
    }
}
