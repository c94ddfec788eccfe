using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Eel.Gh
{
    /// <summary>
    /// How a wire is filled while we are painting its body.
    ///
    /// A gradient shows which way the value flows. It is only used when exactly
    /// one end of the run is selected.
    /// </summary>
    internal static class WireBrushes
    {
        // Fault colours: red for an error, amber for a warning.
        public static readonly Color Error = Color.FromArgb(0xD9, 0x3B, 0x1F);
        public static readonly Color Warning = Color.FromArgb(0xE8, 0x90, 0x1E);

        /// <summary>
        /// The brush a wire's body is painted with.
        ///
        /// A fault on the source's owner outranks the wire's own colour, whether
        /// it was picked or assigned. That colour is not changed, so it shows
        /// again once the fault is gone.
        /// </summary>
        public static Brush Fill(WireRun run, PointF a, PointF b, Color? assigned)
        {
            // Faults are checked before anything else, so an erroring or warning source paints
            // solid red or amber even when one or both ends are selected.
            var fault = FaultColour(run.Source);
            if (fault is Color faulted) return new SolidBrush(faulted);

            // The run's own style colour wins over the assigned colour, and the default colour,
            // which depends on whether the source holds data, is the last resort.
            Color colour = run.Style?.Colour
                ?? assigned
                ?? DefaultColour(run.Source);

            // Both ends selected means the whole wire is selected; neither end
            // selected keeps the wire's own colour.
            if (run.SourceSelected && run.TargetSelected) return new SolidBrush(Selected());
            if (!run.SourceSelected && !run.TargetSelected) return new SolidBrush(colour);

            // A degenerate span has no direction left to speak of.
            var dx = a.X - b.X;
            var dy = a.Y - b.Y;
            // Ends closer than two canvas units apart (squared length under 4) fall back to the
            // solid selected colour, since a gradient along so short an axis has no usable
            // direction.
            if (dx * dx + dy * dy < 4f) return new SolidBrush(Selected());

            // The selected end gets the highlight and the other end keeps the wire's colour, so
            // the gradient runs from the highlight at the source when the source is selected and
            // towards it otherwise.
            var fromSource = run.SourceSelected ? Selected() : colour;
            var toTarget = run.SourceSelected ? colour : Selected();
            return Along(run.Route, a, b, fromSource, toTarget);
        }

        private static Brush Along(List<PointF> route, PointF a, PointF b, Color from, Color to)
        {
            var axis = new PointF(b.X - a.X, b.Y - a.Y);
            var span = axis.X * axis.X + axis.Y * axis.Y;

            // Where the grips are is not where the wire BEGINS. A route can
            // reach beyond its ends, so the gradient is stretched to span the
            // wire as it is drawn. Only ever taken outwards.
            float lowest = 0f;
            float highest = 1f;
            if (route != null && span > 1f)
            {
                foreach (var point in route)
                {
                    // Projects each route point onto the a-to-b axis as a fraction of its length:
                    // 0 at a, 1 at b, negative behind a and above 1 beyond b.
                    var along = ((point.X - a.X) * axis.X + (point.Y - a.Y) * axis.Y) / span;
                    if (along < lowest) lowest = along;
                    if (along > highest) highest = along;
                }
            }

            var reach = highest - lowest;
            // A reach barely above 1 means no route point lies outside the grips, so the gradient
            // can run grip to grip.
            if (reach <= 1.0001f) return new LinearGradientBrush(a, b, from, to);

            // With a at (0,0), b at (10,0) and a route reaching x = -5 and x = 20, lowest is -0.5
            // and highest is 2, so the brush runs from (-5,0) to (20,0).
            var start = new PointF(a.X + axis.X * lowest, a.Y + axis.Y * lowest);
            var end = new PointF(a.X + axis.X * highest, a.Y + axis.Y * highest);

            // Where the grips fall INSIDE the wire the gradient has to be
            // PIECEWISE, or the selected colour bleeds past a grip and onto
            // the far part of the wire. Four stops hold each colour across the
            // length beyond its own grip; where a grip sits at the end of the
            // span a plain two colour gradient is used.
            var t1 = (0 - lowest) / reach;
            // Continuing that example, reach is 2.5, so the grips sit at t1 = 0.2 and t2 = 0.6
            // along the stretched brush.
            var t2 = (1 - lowest) / reach;
            // ColorBlend positions have to rise strictly from 0 to 1, so grips sitting on or next
            // to the ends, or on each other, use the plain two-colour brush instead.
            if (t1 <= 0.0001f || t2 >= 0.9999f || t2 - t1 <= 0.0001f)
                return new LinearGradientBrush(start, end, from, to);

            return new LinearGradientBrush(start, end, from, to)
            {
                InterpolationColors = new ColorBlend
                {
                    Colors = new[] { from, from, to, to },
                    Positions = new[] { 0f, t1, t2, 1f },
                },
            };
        }

        // `IGH_ActiveObject` rather than `IGH_Component`, so parameters
        // colour too.
        //
        // `Error` outranks `Warning`.
        private static Color? FaultColour(IGH_Param source)
        {
            // Any exception while reading the owner's state is treated as no fault, so painting
            // carries on.
            try
            {
                if (!(source?.Attributes?.GetTopLevel?.DocObject is IGH_ActiveObject owner)) return null;
                switch (owner.RuntimeMessageLevel)
                {
                    case GH_RuntimeMessageLevel.Error: return Error;
                    case GH_RuntimeMessageLevel.Warning: return Warning;
                    default: return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// What a plain wire is worth.
        ///
        /// EMPTY and FILLED are different states: a source with data gets the
        /// skin's default wire colour, one without gets its empty colour.
        /// </summary>
        private static Color DefaultColour(IGH_Param source)
        {
            try
            {
                // A source without data, or one whose data cannot be read, gets the empty colour.
                return source?.VolatileData != null && !source.VolatileData.IsEmpty
                    ? GH_Skin.wire_default
                    : GH_Skin.wire_empty;
            }
            catch
            {
                // Fixed grey used when the skin colours cannot be read.
                return Color.FromArgb(64, 74, 84);
            }
        }

        private static Color Selected()
        {
            // Falls back to white if the skin's selected colour cannot be read.
            try { return GH_Skin.wire_selected_a; }
            catch { return Color.White; }
        }
    }
}
