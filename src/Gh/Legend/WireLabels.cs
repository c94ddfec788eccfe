using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Eel.Core;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

namespace Eel.Gh.Legend
{
    /// <summary>
    /// Labels and family colour for the wires themselves.
    ///
    /// A label is drawn over the link rather than carried by it. The source type of
    /// every wire is looked up through WireTypeReader, which remembers it until the
    /// solution ends.
    /// </summary>
    static class WireLabels
    {
        const float PadX = 4;
        const float PadY = 1.5f;

        static Font LabelFont => GH_FontServer.Small;

        /// <summary>The family colour for this wire, where automatic colouring is on and the family is known.</summary>
        public static Color? AutoColourFor(LegendComponent legend, WireRun run)
        {
            // Null when there is no legend, automatic colouring is off, the wire has no source, or
            // its family is Unknown.
            if (legend == null || !legend.AutoColour || run?.Source == null) return null;
            WireFamily family = WireTypeReader.FamilyOf(run.Source);
            return family == WireFamily.Unknown ? null : legend.ColourFor(family);
        }

        /// <summary>
        /// The text this wire carries: the meaning of its chosen colour, else the name of
        /// its family when automatic colouring is on.
        /// </summary>
        public static string TextFor(LegendComponent legend, WireRun run)
        {
            if (legend == null || !legend.ShowLabels) return string.Empty;

            // A chosen colour wins over the family, and its meaning is returned even when empty.
            if (run != null && run.Style?.Colour != null) return legend.MeaningFor(run.Style.Colour.Value);
            if (!legend.AutoColour || run?.Source == null) return string.Empty;

            WireFamily family = WireTypeReader.FamilyOf(run.Source);
            return family == WireFamily.Unknown ? string.Empty : WireTypes.NameOf(family);
        }

        /// <summary>Where the box for a label of this size goes - along the route, its middle by default.</summary>
        public static RectangleF BoxFor(WireRun run, string text)
        {
            if (run?.Route == null || string.IsNullOrEmpty(text)) return RectangleF.Empty;

            // LabelAt is a fraction along the route; 0.5, the default, is the middle.
            PointF at = WireHandles.PointAlong(run.Route, run.Style?.LabelAt ?? 0.5f);
            Size size = TextRenderer.MeasureText(text, LabelFont);
            // Text measuring 40 x 13 gives a 48 x 16 box centred on the point.
            float width = size.Width + 2 * PadX;
            float height = size.Height + 2 * PadY;
            return new RectangleF(at.X - width * 0.5f, at.Y - height * 0.5f, width, height);
        }

        public static void Draw(Graphics graphics, WireRun run, string text)
        {
            RectangleF box = BoxFor(run, text);
            if (box.IsEmpty) return;

            // Without a chosen colour, the label takes Ink.
            Color colour = run.Style?.Colour ?? EelTheme.Ink;
            using (var path = EelTheme.Rounded(box, box.Height * 0.35f))
            {
                // The fill is the colour 82% of the way to white; the text below is 45% of the way
                // to black.
                using (var brush = new SolidBrush(EelTheme.Blend(colour, Color.White, 0.82f)))
                using (var pen = new Pen(colour, 1.1f) { LineJoin = LineJoin.Round })
                {
                    graphics.FillPath(brush, path);
                    graphics.DrawPath(pen, path);
                }
            }

            using (var ink = new SolidBrush(EelTheme.Blend(colour, Color.Black, 0.45f)))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, FormatFlags = StringFormatFlags.NoWrap })
                graphics.DrawString(text, LabelFont, ink, box, format);
        }
    }

    /// <summary>
    /// The type a link carries, taken from its source's data where there is any, else
    /// from the type the source declares, and remembered until the solution ends.
    /// </summary>
    static class WireTypeReader
    {
        /// <summary>
        /// Keyed by the param's instance, so two params of one type are looked up separately;
        /// emptied at every SolutionEnd.
        /// </summary>
        static readonly Dictionary<System.Guid, WireFamily> Cache = new Dictionary<System.Guid, WireFamily>();
        static readonly Dictionary<System.Type, bool> Askable = new Dictionary<System.Type, bool>();

        public static void Watch(GH_Document document)
        {
            if (document == null) return;
            // Each call adds another handler to that document.
            document.SolutionEnd += (s, e) => Cache.Clear();
        }

        public static WireFamily FamilyOf(IGH_Param source)
        {
            if (source == null) return WireFamily.Unknown;
            // Unknown is cached too, so a source without readable data stays Unknown until the
            // solution ends.
            if (Cache.TryGetValue(source.InstanceGuid, out WireFamily known)) return known;

            WireFamily family = WireTypes.FamilyOf(TypeNameOf(source));
            Cache[source.InstanceGuid] = family;
            return family;
        }

        static string TypeNameOf(IGH_Param source)
        {
            try
            {
                Grasshopper.Kernel.Data.IGH_Structure data = source.VolatileData;
                // The first IGH_Goo item found, in path order, decides the type.
                if (data != null && !data.IsEmpty)
                {
                    foreach (Grasshopper.Kernel.Data.GH_Path path in data.Paths)
                    {
                        var branch = data.get_Branch(path);
                        if (branch == null) continue;
                        foreach (object item in branch)
                            if (item is IGH_Goo goo) return goo.TypeName;
                    }
                }

                return CanDeclareType(source) ? source.TypeName : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Whether this source may be *asked* its type. A generic param declared over an
        /// interface or an abstract type may throw out of TypeName instead of returning a
        /// name, so any such type argument anywhere up the hierarchy answers no. The answer
        /// is remembered per type.
        /// </summary>
        static bool CanDeclareType(IGH_Param source)
        {
            System.Type type = source.GetType();
            if (Askable.TryGetValue(type, out bool known)) return known;

            bool ask = true;
            // Walks up the base types and stops as soon as one type argument rules asking out.
            for (System.Type t = type; t != null && ask; t = t.BaseType)
            {
                if (!t.IsGenericType) continue;
                foreach (System.Type argument in t.GetGenericArguments())
                    if (argument.IsInterface || argument.IsAbstract) { ask = false; break; }
            }
            Askable[type] = ask;
            return ask;
        }
    }
}
